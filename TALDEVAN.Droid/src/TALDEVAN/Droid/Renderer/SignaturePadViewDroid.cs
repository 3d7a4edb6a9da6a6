/*
 * Renders the shared SignaturePadFormView as a native layout holding a SignaturePad view plus sign
 * and cancel buttons. The layout is inflated once, when an element is attached, and the pad and
 * form view are linked to each other. FillSignaturePadView then styles the layout for the
 * element's mode and wires its controls to the form view's Dismiss, ValidateSignature and
 * DeleteRedlining. Redlining mode gives a black pad with thicker dark red strokes and a delete
 * label; other modes give a white pad with a caption and signature line.
 */
using System;

using Android.Content;
using Android.Widget;
using Xamarin.Forms;
using TALDEVAN.Views;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;
using RelativeLayout = Android.Widget.RelativeLayout;
using Button = Android.Widget.Button;
using SignaturePad;
using Android.Graphics;
using Android.Util;

[assembly: Xamarin.Forms.ExportRenderer(typeof(TALDEVAN.Views.SignaturePadFormView), typeof(TALDEVAN.Droid.Renderer.SignaturePadViewDroid))]

namespace TALDEVAN.Droid.Renderer
{
    public class SignaturePadViewDroid : ViewRenderer<SignaturePadFormView, RelativeLayout>
    {
        #region Fields
        SignaturePadFormView _signatureCrossView;
        SignaturePad.SignaturePadView _signaturePadView;
        #endregion

        #region Methods
        public SignaturePadViewDroid(Context context) : base(context)
        {
        }
        protected override void OnElementChanged(ElementChangedEventArgs<TALDEVAN.Views.SignaturePadFormView> e)
        {
            base.OnElementChanged(e);
            // Runs only for the first element attached; later element changes keep the existing
            // control and do not restyle it.
            if (Control == null && e.NewElement != null)
            {
                var inflater = Android.Views.LayoutInflater.From(Context);
                var rootLayout = (RelativeLayout)inflater.Inflate(Resource.Layout.signature, null);
                _signaturePadView = rootLayout.FindViewById<SignaturePad.SignaturePadView>(Resource.Id.signaturePadView);
                _signaturePadView._signatureCrossView = e.NewElement;
                _signatureCrossView = e.NewElement;

                // The native control is set before styling, and _signatureCrossView must already
                // be assigned because FillSignaturePadView reads its mode and texts.
                SetNativeControl(rootLayout);

                FillSignaturePadView(rootLayout);

            }
        }

        /// <summary>
        /// Each call attaches another set of click handlers, so it runs only once for each inflated
        /// layout.
        /// </summary>
        public void FillSignaturePadView(RelativeLayout rootLayout)
        {


            View signatureLine = rootLayout.FindViewById<View>(Resource.Id.imgSignLine);

            if (_signatureCrossView.CurrentMode == SignaturePadFormView.Mode.Redlining)
            {
                _signaturePadView.Caption.SetPadding(0, 0, 0, 0);
            }
            else
            {
                _signaturePadView.Caption.Text = _signatureCrossView.SignatureLabelText;
                _signaturePadView.Caption.SetTextSize(ComplexUnitType.Sp, 16);
                _signaturePadView.Caption.SetTextColor(Android.Graphics.Color.Black);
                _signaturePadView.Caption.SetPadding(0, 0, 0, 25);
            }

            Android.Graphics.Color currentBackGround = (_signatureCrossView.CurrentMode == SignaturePadFormView.Mode.Redlining ? Android.Graphics.Color.Black : Android.Graphics.Color.White);

            _signaturePadView.SignatureLine.Visibility = (_signatureCrossView.CurrentMode == SignaturePadFormView.Mode.Redlining ? Android.Views.ViewStates.Invisible : Android.Views.ViewStates.Visible);
            _signaturePadView.Caption.Visibility = (_signatureCrossView.CurrentMode == SignaturePadFormView.Mode.Redlining ? Android.Views.ViewStates.Invisible : Android.Views.ViewStates.Visible);
            _signaturePadView.DeleteLabel.Visibility = (_signatureCrossView.CurrentMode == SignaturePadFormView.Mode.Redlining ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Invisible);

            // imgSignLine is a view from the layout, separate from the pad's own SignatureLine,
            // and it takes the same colour as the pad background.
            signatureLine.SetBackgroundColor(currentBackGround);
            _signaturePadView.SignaturePrompt.Visibility = Android.Views.ViewStates.Invisible;
            _signaturePadView.ClearLabel.SetTextColor(Android.Graphics.Color.Black);
            _signaturePadView.ClearLabel.SetTextSize(ComplexUnitType.Sp, 16);

            _signaturePadView.BackgroundColor = currentBackGround;
            _signaturePadView.StrokeColor = (_signatureCrossView.CurrentMode == SignaturePadFormView.Mode.Redlining ? Android.Graphics.Color.DarkRed : Android.Graphics.Color.Black);
            _signaturePadView.StrokeWidth = (_signatureCrossView.CurrentMode == SignaturePadFormView.Mode.Redlining ? 15 : 10);




            using (Button btn = rootLayout.FindViewById<Button>(Resource.Id.btnSign))
            {
                btn.Text = _signatureCrossView.SaveButtonText;
                btn.Click += async delegate
                {
                    // Taps are ignored until the pad has a laid-out size. A blank pad closes the
                    // form without a signature; otherwise the pad's signature is passed to
                    // ValidateSignature.
                    if (_signaturePadView.Width <= 0 || _signaturePadView.Height <= 0)
                        return;
                    else if (_signaturePadView.IsBlank)
                    {
                        await this._signatureCrossView.Dismiss();
                    }
                    else
                    {
                        await this._signatureCrossView.ValidateSignature(_signaturePadView.GetSignature());
                    }
                };

            }

            using (Button btnCancel = rootLayout.FindViewById<Button>(Resource.Id.btnCancelSign))
            {
                btnCancel.Text = _signatureCrossView.CancelButtonText;

                btnCancel.Click += async delegate
                {
                    await this._signatureCrossView.Dismiss();

                };

            }
            // The delete label is visible only in Redlining mode, so this handler can fire only
            // there.
            _signaturePadView.DeleteLabel.Click += delegate
            {
                _signatureCrossView.DeleteRedlining();
            };



        }
        #endregion
    }


}
