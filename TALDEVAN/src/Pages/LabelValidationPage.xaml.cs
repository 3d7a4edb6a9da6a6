/*
 * Checks a scanned reference number against the label format and shows the result as three status
 * labels: the HBN part, the piece part and the full format. When the full format fails, it also
 * shows the reference rebuilt as colored spans, with unmatched text on red. The reference comes
 * from the app's session scan result. When that result is absent, all three statuses are set to
 * failure and the shipment button gets no handler. The view model drives photo capture and submit,
 * and each change of its PhotoMiniature property rebuilds the thumbnail on the page.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using TALDEVAN.i18n;
using TALDEVAN.Interfaces;
using TALDEVAN.Models;
using static TALDEVAN.Models.EventModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.ComponentModel;

namespace TALDEVAN.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LabelValidationPage
    {
        /// <summary>
        /// Only ShowShipment is raised here, and OnActionClicked acts on no other value.
        /// </summary>
        private enum ActionType{ CaptureEvent, ShowShipment, ShowDirection }

        IScanCodeResult _scanResult;
		IPhotoHelper _photoHelper;
        /// <summary>
        /// Created once and reused, so every tap on the miniature pushes the same viewer instance.
        /// </summary>
        SignatureViewerPage _photoViewer;

        public LabelValidationPage()
        {
            InitializeComponent();

            // Lets a later PhotoMiniature change rebuild the thumbnail through BuidMiniature.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            _photoHelper = DependencyService.Get<IPhotoHelper>();

            _photoViewer = new SignatureViewerPage { };

            var refData = App.Current.SessionVariables.ScanResultValue;

			if (refData != null) {
				lblBarcodeContent.Text = refData.RefNumber;

				// Anchored at both ends: H, one to twelve capitals or digits (or the
				// three-two-seven hyphenated form), then +Y, four digits and one or more plus
				// signs, so HABC123+Y0001+ passes.
				bool ok_new_standard = Regex.IsMatch (refData.RefNumber, @"^H([A-Z0-9]{1,12})\+Y(\d{4})\++$") 
					|| Regex.IsMatch (refData.RefNumber, @"^H([A-Z]{3})\-([A-Z]{2})\-([0-9]{7})\+Y(\d{4})\++$");

				SetStatus (lblOkNewStandard, ok_new_standard);
				ViewModel.NoValidReference = !ok_new_standard;

				var str = new FormattedString ();

				// Only the start is anchored, so text after the HBN part does not affect this
				// status, and the unhyphenated form needs at least four characters after H.
				bool ok_hbn = Regex.IsMatch (refData.RefNumber, @"^H([A-Z0-9]{4,12})") 
					|| Regex.IsMatch (refData.RefNumber, @"^H([A-Z]{3})\-([A-Z]{2})\-([0-9]{7})");

				SetStatus (lblOkHBN, ok_hbn);

				Match match;
				// Not anchored, so the HBN part is found even behind leading text, which the spans
				// below mark red.
				if (Regex.IsMatch (refData.RefNumber, @"H([A-Z0-9]{4,12})")) {
					match = new Regex (@"H([A-Z0-9]{1,12})").Match (refData.RefNumber);
				} else {
					match = new Regex (@"H([A-Z]{3})\-([A-Z]{2})\-([0-9]{7})").Match (refData.RefNumber);
				}
				// A failed Match reports index 0 and length 0, so with no HBN part the gap check
				// below measures from the start of the text.
				int hbn_begin = match.Index;
				int hbn_length = match.Length;
				if (match.Success) {
					if (hbn_begin > 0) {
						str.Spans.Add (new Span { 
							Text = refData.RefNumber.Substring (0, hbn_begin),
							BackgroundColor = Color.Red
						});
					}
					str.Spans.Add (new Span { Text = match.Value });
				}

				SetStatus (lblOkPiece, Regex.IsMatch (refData.RefNumber, @"\+Y(\d{4})\++$"));
				Match piece_num_match = new Regex (@"\+Y(\d{4})\+").Match (refData.RefNumber);
				int piece_num_begin = piece_num_match.Index;
				int piece_num_length = piece_num_match.Length;
				if (piece_num_match.Success) {
					// For XHABC123+Y0001+, the HBN match is at 1 with length 7, giving a red X,
					// then the HBN span, no gap because the piece starts at 8, and the piece span
					// with nothing after it.
					if (piece_num_begin > hbn_begin + hbn_length) {
						str.Spans.Add (new Span { 
							Text = refData.RefNumber.Substring (hbn_begin + hbn_length, piece_num_begin - hbn_begin - hbn_length),
							BackgroundColor = Color.Red
						});
					}
					str.Spans.Add (new Span { Text = piece_num_match.Value });

					if (refData.RefNumber.Length > piece_num_begin + piece_num_length) {
						str.Spans.Add (new Span { 
							Text = refData.RefNumber.Substring (piece_num_begin + piece_num_length, refData.RefNumber.Length - piece_num_begin - piece_num_length),
							BackgroundColor = Color.Red
						});
					}
				} else if (match.Success) {
					// Without a piece part, everything after the HBN part is marked red.
					str.Spans.Add (new Span { 
						Text = refData.RefNumber.Substring (hbn_begin + hbn_length, refData.RefNumber.Length - hbn_begin - hbn_length),
						BackgroundColor = Color.Red
					});
				} else {
					// Neither part was found, so the whole reference is red.
					str.Spans.Add (new Span { 
						Text = refData.RefNumber,
						BackgroundColor = Color.Red
					});
				}

				// The colored spans are only shown when the full format fails.
				if (!ok_new_standard) {
					lblIncorrect.IsVisible = true;
					lblIncorrectValue.IsVisible = true;

					lblIncorrectValue.FormattedText = str;
				}

				_scanResult = refData;


                // Attached only when a scan result exists, so without one the button does nothing.
                BtnShowShipment.Clicked += (s, e) => OnActionClicked(ActionType.ShowShipment);

				// Shows a photo the view model may already hold, and the return skips the failure
				// statuses below.
				BuidMiniature ();
				return;
			}

			SetStatus (lblOkHBN, false);
			SetStatus (lblOkNewStandard, false);
			SetStatus (lblOkPiece, false);
        }


		void ViewModel_PropertyChanged (object sender, PropertyChangedEventArgs e)
        {
			if (e.PropertyName == "PhotoMiniature") {
				BuidMiniature ();
            }
        }

		async void BuidMiniature() {
			if (ViewModel.PhotoMiniature == null)
				return;

			// A smaller thumbnail edge is requested on Android.
			int size= Device.OS == TargetPlatform.Android ? 80 : 200;

			Thumbnail thumbnail = await _photoHelper.LoadThumbnailBitmapAsync (ViewModel.PhotoMiniature, size, size);
			// The factory builds a new MemoryStream from the thumbnail bytes on each call, so the
			// image can be read again.
			ImgPhotoMiniature.Source = ImageSource.FromStream(() => new MemoryStream(thumbnail.Stream.ToArray()));

			// Scales the page width from 80 by the thumbnail's width-to-height ratio, so a 200 by
			// 150 thumbnail gives 80 × 200 / 150.
			this.WidthRequest = 80 * thumbnail.Width / thumbnail.Height;
		}

		void SetStatus(Label lbl, bool isOk) {
			if (isOk) {
				lbl.Text = "\uF00C";
				lbl.TextColor = Color.Green;
			} else {
				lbl.Text = "\uF071";
				lbl.TextColor = Color.Red;
			}
		}

		void OnActionClicked(ActionType captureEvent){

            if (_scanResult == null)
                return;

			// PushAsync is not awaited, so this returns before navigation completes.
			if (captureEvent == ActionType.ShowShipment)
                Navigation.PushAsync (new ShipmentDetails ());
		}

		async void TakePictureClicked (object sender, EventArgs e)
		{
			await ViewModel.TakePicture (false);
		}

		async void SubmitClicked(object sender, EventArgs e)
		{
			await ViewModel.Submit ();
		}

		async void OnMiniatureTapped (object sender, EventArgs e)
		{
			await Navigation.PushAsync (_photoViewer, true);
		}

    }

}
