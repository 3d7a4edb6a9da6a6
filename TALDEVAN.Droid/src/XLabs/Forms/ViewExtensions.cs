/*
 * Renders a Forms view through its Android renderer, sizes the native group to the given
 * rectangle, lays out the Forms view in that rectangle and returns the group.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Rectangle = Xamarin.Forms.Rectangle;

namespace XLabs.Forms
{
    public static class ViewExtensions
    {
        public static Android.Views.ViewGroup ConvertFormsToNative(this View view, Rectangle size)
        {
            var vRenderer = Xamarin.Forms.Platform.Android.Platform.CreateRenderer(view);
            var viewGroup = vRenderer.ViewGroup;
            vRenderer.Tracker.UpdateLayout();

            var layoutParams = new Android.Views.ViewGroup.LayoutParams((int)size.Width, (int)size.Height);
            viewGroup.LayoutParameters = layoutParams;

            Xamarin.Forms.Rectangle forceLayoutBound = size;
            view.Layout(forceLayoutBound);

            // The native bounds use WidthRequest and HeightRequest, which are -1 unless set, not
            // the rectangle.
            viewGroup.Layout(0, 0, (int)view.WidthRequest, (int) view.HeightRequest);
            return viewGroup;
        }
    }
}
