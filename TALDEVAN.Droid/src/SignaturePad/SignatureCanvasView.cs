using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace SignaturePad
{
    /// <summary>
    ///   The View that does all the drawing, putting the image in the ImageView.
    /// </summary>
    internal class SignatureCanvasView : View
    {
        /// <summary>
        /// Both are supplied by the owner. The view does not build or change them.
        /// </summary>
        private Path currentPath;
        private Paint currentPaint;

        /// <summary>
        /// Initializes a new instance of the SignatureCanvasView class.
        /// </summary>
        /// <param name="context">context</param>
        public SignatureCanvasView(Context context) : base(context)
        {
            this.Initialize();
        }

        /// <summary>
        /// Initializes a new instance of the SignatureCanvasView class.
        /// </summary>
        /// <param name="context">context</param>
        /// <param name="attrs">attrs</param>
        public SignatureCanvasView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            this.Initialize();
        }

        /// <summary>
        /// Initializes a new instance of the SignatureCanvasView class.
        /// </summary>
        /// <param name="context">context</param>
        /// <param name="attrs">attrs</param>
        /// <param name="defStyle">defStyle</param>
        public SignatureCanvasView(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            this.Initialize();
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        private void Initialize()
        {     
        }
            
        /// <summary>
        /// Sets the path to render on the next draw call.
        /// </summary>
        public Path Path
        {
            // Setting the path does not invalidate the view, so the caller must request a redraw.
            set { this.currentPath = value; }
        }

        /// <summary>
        /// Sets the Paint to use for this path
        /// </summary>
        public Paint Paint
        {
            set { this.currentPaint = value; }
        }

        /// <summary>
        /// Draw the Path onto the canvas
        /// </summary>
        /// <param name="canvas">The canvas to draw onto</param>
        protected override void OnDraw(Canvas canvas)
        {
            // A null or empty path draws nothing, which leaves the canvas blank before the first
            // stroke.
            if (this.currentPath == null || this.currentPath.IsEmpty)
            {
                return;
            }
    
            canvas.DrawPath(this.currentPath, this.currentPaint);
        }
    }
}
