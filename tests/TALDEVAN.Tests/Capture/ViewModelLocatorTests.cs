using System.Runtime.CompilerServices;
using TALDEVAN.ViewModels;
using Xunit;

namespace TALDEVAN.Tests.Capture
{
    public class ViewModelLocatorTests
    {
        [Fact]
        public void GetFindsTheSharedInstanceOfExactlyThatType()
        {
            // The view models need the Forms platform to be built, so the locator gets two by hand.
            var locator = (ViewModelLocator)RuntimeHelpers.GetUninitializedObject(typeof(ViewModelLocator));
            var main = new BaseViewModel();
            var application = new ApplicationViewModel();
            typeof(ViewModelLocator).GetProperty(nameof(ViewModelLocator.MainViewModel)).SetValue(locator, main);
            typeof(ViewModelLocator).GetProperty(nameof(ViewModelLocator.ApplicationViewModel)).SetValue(locator, application);

            Assert.Same(main, locator.Get<BaseViewModel>());
            Assert.Same(application, locator.Get<ApplicationViewModel>());
            // A view model the locator does not hold is new on every call.
            Assert.NotSame(locator.Get<ActivationViewModel>(), locator.Get<ActivationViewModel>());
        }
    }
}
