using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;

namespace SignaturePad
{
    /// <summary>
    ///   Extends the standard <see cref="ImageView" /> with the ability to
    ///   reclaim memory from the view once the receiving control changes
    ///   its value (at which time the image would change) to prevent
    ///   a large memory leak.
    /// </summary>
    /// <remarks>
    ///   don't forget to call this.Dispose() when this view is no longer needed,
    ///   so it can release its underlying image!
    /// </remarks>
    public class ClearingImageView : ImageView
    {
        private Bitmap imageBitmap;

        #region Constructors

        /// <summary>
        ///   Creates a new instance of the (android.widget) <see cref="ClearingImageView" />
        ///   control using the supplied context.
        /// </summary>
        public ClearingImageView(Context context)
            : base(context)
        {
        }

        /// <summary>
        ///   Creates a new instance of the (android.widget) <see cref="ClearingImageView" />
        ///   control using the supplied context and attribute set.
        /// </summary>
        public ClearingImageView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        /// <summary>
        ///   Creates a new instance of the (android.widget) <see cref="ClearingImageView" />
        ///   control using the supplied context, attribute set, and style.
        /// </summary>
        public ClearingImageView(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
        }

        #endregion

        /// <summary>
        ///   Sets a bitmap as the content of this ImageView.
        /// </summary>
        /// <param name="bm">The bitmap to set</param>
        public override void SetImageBitmap(Bitmap bm)
        {
            // The new bitmap is handed to the view before the old one is recycled, so the view
            // never draws a recycled bitmap.
            base.SetImageBitmap(bm);

            if (imageBitmap != null && imageBitmap != bm)
            {
                imageBitmap.Recycle();
                imageBitmap.Dispose();
            }

            // Keeps the bitmap so the next call, or Dispose, can free it.
            imageBitmap = bm;

            // Forces a collection after the swap so the replaced bitmap's memory is freed
            // promptly.
            System.GC.Collect();
        }
    }
}
