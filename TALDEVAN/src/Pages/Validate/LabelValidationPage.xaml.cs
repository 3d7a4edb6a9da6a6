/*
 * Checks the last scanned reference against two accepted label formats and shows green or red
 * status icons for the whole label, its H-prefixed part and its piece part. The constructor reads
 * the validate manager's last result once, runs the regex checks and, when the full format fails,
 * shows the reference with red backgrounds on the stretches outside the matched parts. The
 * shipment button is wired only when a result exists, and the thumbnail is rebuilt whenever the
 * view model's PhotoMiniature changes.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using TALDEVAN.Framework;
using TALDEVAN.Interfaces;
using TALDEVAN.Managers;
using static TALDEVAN.Models.EventModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALDEVAN.Pages.Validate
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LabelValidationPage
    {
        private enum ActionType
        {
            CaptureEvent,
            ShowShipment,
            ShowDirection
        }
        private IScanCodeResult _scanResult;
        private IPhotoHelper _photoHelper;
        private SignatureViewerPage _photoViewer;

        public LabelValidationPage()
        {
            InitializeComponent();

            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            _photoHelper = DependencyService.Get<IPhotoHelper>();

            _photoViewer = new SignatureViewerPage();

            var result = SingletonBase<ValidateEventManager>.Instance.LastResult;
            if (result != null)
            {
                lblBarcodeContent.Text = result.RefNumber;

                // Anchored at both ends: H plus 1–12 letters or digits, or the dashed form, then
                // +Y, four digits and one or more trailing plus signs, e.g. "HABCD+Y0001+".
                var isValidNewStandard = Regex.IsMatch(result.RefNumber, @"^H([A-Z0-9]{1,12})\+Y(\d{4})\++$") ||
                                    Regex.IsMatch(result.RefNumber, @"^H([A-Z]{3})\-([A-Z]{2})\-([0-9]{7})\+Y(\d{4})\++$");
                SetStatus(lblOkNewStandard, isValidNewStandard);
                ViewModel.NoValidReference = !isValidNewStandard;
                
                var hawbString = new FormattedString();

                // Anchored only at the start and needing at least four characters, so "HAB+Y0001+"
                // passes the full check above yet gets a red icon here.
                var isValidHBN = Regex.IsMatch(result.RefNumber, @"^H([A-Z0-9]{4,12})") ||
                                    Regex.IsMatch(result.RefNumber, @"^H([A-Z]{3})\-([A-Z]{2})\-([0-9]{7})");
                SetStatus(lblOkHBN, isValidHBN);
                Match hawbMatch;
                // Both searches are unanchored, so an H run anywhere in the text counts. The match
                // taken on the next line accepts a single character, so it picks the first H
                // followed by any letter or digit.
                if (Regex.IsMatch(result.RefNumber, @"H([A-Z0-9]{4,12})"))
                {
                    hawbMatch = new Regex(@"H([A-Z0-9]{1,12})").Match(result.RefNumber);
                }
                else
                {
                    hawbMatch = new Regex(@"H([A-Z]{3})\-([A-Z]{2})\-([0-9]{7})").Match(result.RefNumber);
                }
                var hawbMatchIndex = hawbMatch.Index;
                var hawbMatchLength = hawbMatch.Length;
                if (hawbMatch.Success)
                {
                    // Text before the matched part is shown on red.
                    if (hawbMatchIndex > 0) hawbString.Spans.Add(new Span { Text = result.RefNumber.Substring(0, hawbMatchIndex), BackgroundColor = Color.Red });
                    hawbString.Spans.Add(new Span { Text = hawbMatch.Value });
                }

                var isValidPiece = Regex.IsMatch(result.RefNumber, @"\+Y(\d{4})\++$");
                SetStatus(lblOkPiece, isValidPiece);
                // Needs only one plus after the digits and is not tied to the end. For
                // "HABCD+Y0001++" the piece is "+Y0001+" at index 5, and the last "+" becomes a
                // red span.
                var pieceMatch = new Regex(@"\+Y(\d{4})\+").Match(result.RefNumber);
                var pieceMatchIndex = pieceMatch.Index;
                var pieceMatchLength = pieceMatch.Length;
                if (pieceMatch.Success)
                {
                    // A failed H match has index 0 and length 0, so here everything before the
                    // piece is shown red.
                    if (pieceMatchIndex > (hawbMatchIndex + hawbMatchLength)) hawbString.Spans.Add(new Span { Text = result.RefNumber.Substring(hawbMatchIndex + hawbMatchLength, pieceMatchIndex - hawbMatchIndex - hawbMatchLength), BackgroundColor = Color.Red });
                    hawbString.Spans.Add(new Span { Text = pieceMatch.Value });
                    if (result.RefNumber.Length > (pieceMatchIndex + pieceMatchLength)) hawbString.Spans.Add(new Span { Text = result.RefNumber.Substring(pieceMatchIndex + pieceMatchLength, result.RefNumber.Length - pieceMatchIndex - pieceMatchLength), BackgroundColor = Color.Red });
                }
                else if (hawbMatch.Success)
                {
                    // No piece part: all text after the H part is red.
                    hawbString.Spans.Add(new Span { Text = result.RefNumber.Substring(hawbMatchIndex + hawbMatchLength, result.RefNumber.Length - hawbMatchIndex - hawbMatchLength), BackgroundColor = Color.Red });
                }
                else
                {
                    // Neither part found: the whole reference is one red span.
                    hawbString.Spans.Add(new Span{Text = result.RefNumber, BackgroundColor = Color.Red});
                }

                if (!isValidNewStandard)
                {
                    lblIncorrect.IsVisible = true;
                    lblIncorrectValue.IsVisible = true;
                    lblIncorrectValue.FormattedText = hawbString;
                }

                // _scanResult is set only here, so the action handler does nothing when no result
                // was present.
                _scanResult = result;
                BtnShowShipment.Clicked += (s, e) => OnActionClicked(ActionType.ShowShipment);
                BuildMiniature();
            }
            else
            {
                // Without a scan result all three checks show the failure icon.
                SetStatus(lblOkHBN, false);
                SetStatus(lblOkNewStandard, false);
                SetStatus(lblOkPiece, false);
            }
        }
        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.PhotoMiniature))
            {
                BuildMiniature();
            }
        }

        /// <summary>
        /// Returns early while no photo is set. Android loads a smaller thumbnail than other
        /// platforms.
        /// </summary>
        private async void BuildMiniature()
        {
            if (ViewModel.PhotoMiniature == null)
                return;

            var maxSize = Device.RuntimePlatform == "Android" ? 80 : 200;
            var thumbnailImage = await _photoHelper.LoadThumbnailBitmapAsync(ViewModel.PhotoMiniature, maxSize);
            // The image stream is copied to a byte array so the FromStream factory can hand out a
            // fresh stream every time it is called.
            var thumbnailBuffer = new MemoryStream();
            thumbnailImage.Stream.CopyTo(thumbnailBuffer);
            var thumbnailBytes = thumbnailBuffer.ToArray();
            ImgPhotoMiniature.Source = ImageSource.FromStream(() => new MemoryStream(thumbnailBytes));
            // Sizes the page to the thumbnail's aspect ratio at a height of 80, e.g. 400 by 300
            // gives about 106.
            WidthRequest = 80 * thumbnailImage.Width / thumbnailImage.Height;
        }

        private void SetStatus(Label lbl, bool isOk)
        {
            if (isOk)
            {
                lbl.Text = "\uf00c";
                lbl.TextColor = Color.Green;
            }
            else
            {
                lbl.Text = "\uf071";
                lbl.TextColor = Color.Red;
            }
        }

        private void OnActionClicked(ActionType actionType)
        {
            if (_scanResult == null)
                return;

            if (actionType == ActionType.ShowShipment)
            {
                // Only ShowShipment is handled; the other action types fall through with no
                // effect.
                Navigation.PushAsync(new ShipmentDetails());
            }
        }

        private async void TakePictureClicked(object sender, EventArgs e)
        {
            await ViewModel.TakePicture(fromGallery: false);
        }

        private async void SubmitClicked(object sender, EventArgs e)
        {
            await ViewModel.Submit();
        }

        private async void OnMiniatureTapped(object sender, EventArgs e)
        {
            // Pushes the same viewer instance built in the constructor on every tap.
            await Navigation.PushAsync(_photoViewer);
        }
    }
}
