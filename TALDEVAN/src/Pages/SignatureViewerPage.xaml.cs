/*
 * Shows a signature attachment as an image and lets the user delete it. SetViewerSource stores the
 * attachment and streams its bytes into the image; a landscape image is turned 90 degrees and
 * scaled to the page height, and leaving the page undoes this at once. Deletion asks first,
 * removes the attachment through the shared capture view model, then pops the page.
 */
using System.IO;
using TALDEVAN.Framework;
using static TALDEVAN.Models.EventModel;
using TALDEVAN.Services;
using TALDEVAN.ViewModels;
using TALDEVAN.ViewModels.Capture;
using TALDEVAN.i18n;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALDEVAN.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignatureViewerPage : ContentPage
    {
        public CaptureEventViewModel ViewModel { get; private set; }
        private AttachmentModel _attachment;

        public SignatureViewerPage()
        {
            InitializeComponent();
            ViewModel = SingletonBase<ViewModelLocator>.Instance.CaptureEventViewModel;
            Image.SizeChanged += Image_SizeChanged;
        }

        private void Image_SizeChanged(object sender, System.EventArgs e)
        {
            ForceLayout();
            if (Image.Width > Image.Height)
            {
                Image.RotateTo(90, 250);
                // After the turn the image's width runs vertically, so the scale is page height
                // over image width; for example, width 800 on a 600-high page gives 0.75.
                Image.ScaleTo(Height / Image.Width, 250);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Image.RotateTo(0, 0);
            Image.ScaleTo(1, 0);
        }

        public void SetViewerSource(AttachmentModel attachment)
        {
            _attachment = attachment;
            Image.Source = ImageSource.FromStream(() =>
            {
                // A new stream per call lets the source be read more than once.
                return new MemoryStream(attachment.BytesArray);
            });
        }

        private async void DeletePhotoClicked(object sender, System.EventArgs e)
        {
            if (!await DisplayAlert(ESPResource.signaturePageAlertDeleteTitle,
                ESPResource.signaturePageAlertDeleteQuestion, ESPResource.yes,
                ESPResource.no))
                return;

            ViewModel.DeleteAttachment(_attachment,
                ViewModel.FirstEventOrDefault);

            await SingletonBase<NavigationService>.Instance.PopAsync();
        }
    }
}
