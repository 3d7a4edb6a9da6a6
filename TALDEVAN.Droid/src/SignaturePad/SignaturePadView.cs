using System.Collections.Generic;
using MemoryStream = System.IO.MemoryStream;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace SignaturePad
{
    /// <summary>
    ///   The signature pad adapted to this app: finished strokes show in a <see cref="ClearingImageView" />,
    ///   the stroke being drawn in a <see cref="SignatureCanvasView" />; the signature is the strokes alone
    ///   as a PNG of the pad's size, so the form view can lay them over its watermark or photo.
    /// </summary>
    public class SignaturePadView : RelativeLayout
    {
        /// <summary>
        ///   The form view this pad draws for (set by the renderer).
        /// </summary>
        public TALDEVAN.Views.SignaturePadFormView _signatureCrossView;

        private readonly List<Path> paths = new List<Path>();
        private readonly Paint paint = new Paint();
        private ClearingImageView imageView;
        private SignatureCanvasView canvasView;
        private Path currentPath;

        public SignaturePadView(Context context) : base(context)
        {
            Initialize();
        }

        public SignaturePadView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public TextView Caption { get; private set; }

        public View SignatureLine { get; private set; }

        public TextView SignaturePrompt { get; private set; }

        public TextView ClearLabel { get; private set; }

        public TextView DeleteLabel { get; private set; }

        public Color BackgroundColor
        {
            set => SetBackgroundColor(value);
        }

        public Color StrokeColor
        {
            set => paint.Color = value;
        }

        public float StrokeWidth
        {
            set => paint.StrokeWidth = value;
        }

        public bool IsBlank => paths.Count == 0;

        private void Initialize()
        {
            paint.SetStyle(Paint.Style.Stroke);
            imageView = new ClearingImageView(Context);
            canvasView = new SignatureCanvasView(Context) { Paint = paint };
            SignatureLine = new View(Context);
            Caption = new TextView(Context);
            SignaturePrompt = new TextView(Context) { Text = "X" };
            ClearLabel = new TextView(Context) { Text = "Clear", Visibility = ViewStates.Invisible };
            ClearLabel.Click += (s, e) => Clear();
            DeleteLabel = new TextView(Context) { Text = "Delete" };
            foreach (var view in new View[] { imageView, canvasView, SignatureLine, Caption, SignaturePrompt, ClearLabel, DeleteLabel })
                AddView(view);
        }

        /// <summary>
        ///   Down starts a stroke, each move extends it, up ends it and adds it to the signature.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    currentPath = new Path();
                    currentPath.MoveTo(e.GetX(), e.GetY());
                    break;
                case MotionEventActions.Move:
                    currentPath?.LineTo(e.GetX(), e.GetY());
                    break;
                case MotionEventActions.Up when currentPath != null:
                    currentPath.LineTo(e.GetX(), e.GetY());
                    paths.Add(currentPath);
                    currentPath = null;
                    imageView.SetImageBitmap(GetImage());
                    ClearLabel.Visibility = ViewStates.Visible;
                    break;
            }
            canvasView.Path = currentPath;
            return true;
        }

        public void Clear()
        {
            paths.Clear();
            imageView.SetImageBitmap(null);
            ClearLabel.Visibility = ViewStates.Invisible;
        }

        /// <summary>
        ///   The strokes on a transparent bitmap of the pad's size.
        /// </summary>
        private Bitmap GetImage()
        {
            var image = Bitmap.CreateBitmap(Width, Height, Bitmap.Config.Argb8888);
            using (var canvas = new Canvas(image))
            {
                canvas.DrawColor(Color.Transparent);
                foreach (var path in paths)
                    canvas.DrawPath(path, paint);
            }
            return image;
        }

        public byte[] GetSignature()
        {
            using (var image = GetImage())
            using (var stream = new MemoryStream())
            {
                image.Compress(Bitmap.CompressFormat.Png, 100, stream);
                return stream.ToArray();
            }
        }
    }
}
