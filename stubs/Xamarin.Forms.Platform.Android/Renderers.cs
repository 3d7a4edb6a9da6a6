// Stand-in for the renderer types of Xamarin.Forms.Platform.Android: a custom renderer's native view is
// what the console screen shows for its element.
using System;
using AContext = Android.Content.Context;
using AColor = Android.Graphics.Color;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer : IRegisterable
    {
        VisualElement Element { get; }

        AViewGroup ViewGroup { get; }

        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public abstract class ViewRenderer<TView, TNativeView> : AViewGroup, IVisualElementRenderer where TView : View where TNativeView : AView
    {
        protected ViewRenderer(AContext context) : base(context)
        {
        }

        public TView Element { get; private set; }

        public TNativeView Control { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public AViewGroup ViewGroup => this;

        /// <summary>
        /// Only the cast and OnElementChanged run here; the Forms renderer also reports the
        /// element's later property changes through OnElementPropertyChanged, which this stub
        /// lacks.
        /// </summary>
        public void SetElement(VisualElement element)
        {
            var old = Element;
            Element = (TView)element;
            OnElementChanged(new ElementChangedEventArgs<TView>(old, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
        }

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null)
                RemoveView(Control);
            Control = control;
            AddView(control);
        }

        /// <summary>
        /// The body is empty here; on Android, an OnMeasure override that never calls
        /// SetMeasuredDimension makes Measure throw.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
        }

        protected override void OnDetachedFromWindow()
        {
        }
    }

    /// <summary>A native Android view placed among Forms views.</summary>
    public class NativeViewWrapper : View
    {
        public NativeViewWrapper(AView nativeView) => NativeView = nativeView;

        public AView NativeView { get; }
    }

    public static class LayoutExtensions
    {
        public static View ToView(this AView view) => new NativeViewWrapper(view);
    }

    public static class ColorExtensions
    {
        public static AColor ToAndroid(this Color self) => new AColor(Byte(self.R), Byte(self.G), Byte(self.B), Byte(self.A));

        static int Byte(double value) => (int)(255 * Math.Clamp(value, 0, 1));
    }
}
