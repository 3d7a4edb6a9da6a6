/*
 * Renders a Forms signature pad view as an inflated Android RelativeLayout holding a SignaturePad
 * view. OnElementChanged builds or reuses that layout, and FillSignaturePadView styles it for
 * redlining or signature mode and wires the save, back and delete controls to the Forms view.
 * OnMeasure waits out bursts of measure passes and then loads a background image sized to the
 * native pad. OnDetachedFromWindow releases both views, and its _isDisposing flag makes a pending
 * OnMeasure wait until teardown ends.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using TALDEVAN.Views.Controls;
using SignaturePad;
using Xamarin.Forms.Platform.Android;
namespace TALDEVAN.iOS.Renderer
{
	public class SignaturePadView_Droid : ViewRenderer<SignaturePadFormView, RelativeLayout>
	{
		#region Private Variables
		private SignaturePadFormView _signatureCrossView;
		private SignaturePadView _signatureNative;
		private bool _isDisposing;
		/// <summary>
		/// Counts OnMeasure calls still in progress; only the call that brings it back to zero
		/// loads the background.
		/// </summary>
		private int _newMeasure;
		#endregion

		protected override async void OnElementChanged(ElementChangedEventArgs<SignaturePadFormView> e)
		{
			base.OnElementChanged(e);

			// Only the first attach is configured; swapping in a new element for an old one, or
			// losing the element, returns early.
			if (e.OldElement != null || Element == null)
				return;

			_signatureCrossView = e.NewElement;

			if (_signatureNative == null)
			{
				var rootLayout = LayoutInflater.From(Xamarin.Forms.Forms.Context).Inflate(Resource.Layout.SignatureLayout, null, false) as RelativeLayout;

				FillSignaturePadView(rootLayout);

				SetNativeControl(rootLayout);
			}
			else
			{
				// On reuse the pad itself is the search root, so the child ids are looked up
				// inside it instead of the inflated layout.
				FillSignaturePadView(_signatureNative);
			}

			base.OnElementChanged(e);
		}

	 
		protected override void OnDetachedFromWindow()
		{
			try
			{
				// The flag stays set for the whole teardown and is cleared in finally even if the
				// base call throws.
				_isDisposing = true;
				base.OnDetachedFromWindow();
				_signatureCrossView = null;
				_signatureNative?.Dispose();
				_signatureNative = null;
			}
			finally
			{
				_isDisposing = false;
			}
		} 
		

		protected override async void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			_newMeasure++;
			base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
			// This loop runs at most once and acts as an if: with no pad or a zero height it
			// undoes its increment and returns.
			while (_signatureNative == null || _signatureNative.Height <= 0)
			{
				_newMeasure--;
				return;
			}

			while (_isDisposing)
				await Task.Delay(250);

			await Task.Delay(250);

			// Example: three measures within 250 ms raise the counter to 3; the first two to wake
			// drop it to 2 and 1 and return, and only the third reaches 0 and loads.
			_newMeasure--;
			if (_newMeasure > 0)
				return;
			
			try
			{
				// Detaching during the delays sets this to null, which ends the call quietly.
				if (_signatureCrossView == null)
					return;

				// The Forms view receives height before width.
				using (Stream backgroundStream = _signatureCrossView.GetBackground(_signatureNative.Height, _signatureNative.Width))
				{
					using (Bitmap backgroundBitmap = await BitmapFactory.DecodeStreamAsync(backgroundStream))
						_signatureNative.BackgroundImageView.SetImageBitmap(backgroundBitmap);
				}
			
			}
			catch (Exception)
			{ }
		}
		
		private void FillSignaturePadView(RelativeLayout rootLayout)
		{
			_signatureNative = rootLayout.FindViewById<SignaturePadView>(Resource.Id.SignatureFromXamarinForms);
			var captionLine = rootLayout.FindViewById<View>(Resource.Id.captionLine);

		    // Redlining mode gives a black background, dark red 15-wide strokes and a visible
		    // delete label, and hides the caption and line; other modes give white, black 10-wide
		    // strokes and a captioned line.
		    if (_signatureCrossView.CurrentMode == SignaturePadFormView.Mode.Redlining)
		    {
                _signatureNative.Caption.SetPadding(0, 0, 0, 0);
            }                
		    else
		    {
                _signatureNative.Caption.Text = _signatureCrossView.SignatureLabelText;
                _signatureNative.Caption.SetTextSize(ComplexUnitType.Sp, 16);
                _signatureNative.Caption.SetTextColor(Color.Black);

                _signatureNative.Caption.SetPadding(0, 0, 0, 25);
            }
                

		    Color background = _signatureCrossView.CurrentMode == SignaturePadFormView.Mode.Redlining ? Color.Black : Color.White;
		    _signatureNative.SignatureLine.Visibility = _signatureCrossView.CurrentMode == SignaturePadFormView.Mode.Redlining ? ViewStates.Invisible : ViewStates.Visible;
		    _signatureNative.Caption.Visibility = _signatureCrossView.CurrentMode == SignaturePadFormView.Mode.Redlining ? ViewStates.Invisible : ViewStates.Visible;
		    _signatureNative.DeleteLabel.Visibility = _signatureCrossView.CurrentMode == SignaturePadFormView.Mode.Redlining ? ViewStates.Visible : ViewStates.Invisible;

			captionLine.SetBackgroundColor(background);

			_signatureNative.SignaturePrompt.Visibility = ViewStates.Invisible;

			_signatureNative.ClearLabel.SetTextColor(Color.Black);
			_signatureNative.ClearLabel.SetTextSize(ComplexUnitType.Sp, 16);

			_signatureNative.BackgroundColor = background;
		    _signatureNative.StrokeColor = _signatureCrossView.CurrentMode == SignaturePadFormView.Mode.Redlining ? Color.DarkRed : Color.Black;

			_signatureNative.StrokeWidth = _signatureCrossView.CurrentMode == SignaturePadFormView.Mode.Redlining ? 15 : 10;

			using (var btSave = rootLayout.FindViewById<Button>(Resource.Id.saveButton))
			{
				btSave.Text = _signatureCrossView.SaveButtonText;
				btSave.Click += async (e, o) =>
				{
					// A blank pad dismisses without validating; otherwise the PNG bytes go to
					// ValidateSignature.
					if (_signatureNative.IsBlank)
						await _signatureCrossView.Dismiss();
					else
						await _signatureCrossView.ValidateSignature(GetSignature());
				};
			}

			using (var btBack = rootLayout.FindViewById<Button>(Resource.Id.backButton))
			{
				btBack.Text = _signatureCrossView.CancelButtonText;
				btBack.Click += async (o, e) => { await _signatureCrossView.Dismiss(); };
			}

			_signatureNative.DeleteLabel.Click += (o, e) =>
			{
				_signatureCrossView.DeleteRedlining();
			};
		}

		private byte[] GetSignature()
		{
			// The first argument is true only in Signature mode.
			using (var img = _signatureNative.GetImage(_signatureCrossView.CurrentMode == SignaturePadFormView.Mode.Signature, true))
			{
				using (var stream = new MemoryStream())
				{
					// PNG is lossless, so Android ignores the quality value of 0.
					img.Compress(Bitmap.CompressFormat.Png, 0, stream);
					return stream.ToArray();
				}
			}
		}
	}
}
