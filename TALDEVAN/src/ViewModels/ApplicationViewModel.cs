using Xamarin.Forms;

namespace TALDEVAN.ViewModels
{
    /// <summary>
    /// App-wide state: the text direction of the chosen language and the update message.
    /// </summary>
    public class ApplicationViewModel : BaseViewModel
    {
        private FlowDirection _flowDirection;
        private string _updateRequiredMessage;

        public FlowDirection FlowDirection
        {
            get => _flowDirection;
            set => SetPropertyChanged(ref _flowDirection, value);
        }

        public string UpdateRequiredMessage
        {
            get => _updateRequiredMessage;
            set => SetPropertyChanged(ref _updateRequiredMessage, value);
        }
    }
}
