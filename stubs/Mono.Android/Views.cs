// Stand-in for Android.Views and Android.Widget of Mono.Android: a view tree the console screen shows (touches come from its `sign` command);
// LayoutInflater builds it from the app's Resources/layout/*.xml with the ids of its Resource class.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using SkiaSharp;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public enum TextAlignment
    {
        Center = 4
    }

    public class View : Java.Lang.Object
    {
        int _width = -1;
        int _height = -1;
        Color? _background;

        public View(Context context)
        {
            Context = context;
        }

        /// <summary>As Android's, this reads android:id of an inflated view.</summary>
        public View(Context context, IAttributeSet attrs) : this(context)
        {
            var id = attrs?.GetAttributeValue(LayoutInflater.AndroidNs, "id");
            if (id != null)
                Id = LayoutInflater.ResourceId("Id", id.Substring(id.IndexOf('/') + 1));
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
        {
        }

        public Context Context { get; }

        public Resources Resources => Context?.Resources;

        public int Id { get; set; } = -1;

        public ViewStates Visibility { get; set; }

        public float Alpha { get; set; } = 1;

        public TextAlignment TextAlignment { get; set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        /// <summary>
        /// Before Layout runs, the stub reports the parent's size, or 0 with no parent; Android
        /// reports 0 until the view is laid out.
        /// </summary>
        public int Width => _width >= 0 ? _width : ParentGroup?.Width ?? 0;

        public int Height => _height >= 0 ? _height : ParentGroup?.Height ?? 0;

        public View RootView => ParentGroup?.RootView ?? this;

        internal ViewGroup ParentGroup { get; set; }

        public event EventHandler Click;

        internal bool Clickable => Click != null;

        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        public void SetBackgroundColor(Color color) => _background = color;

        /// <summary>
        /// Padding is ignored in this stub.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom)
        {
        }

        public void Layout(int l, int t, int r, int b)
        {
            // Only the size is kept; the left and top positions are dropped.
            _width = r - l;
            _height = b - t;
        }

        public void Draw(Canvas canvas)
        {
            if (_background.HasValue)
                canvas.DrawColor(_background.Value);
            OnDraw(canvas);
            // Children draw on the same canvas with no offset and no alpha; Android translates the
            // canvas to each child's bounds and applies its alpha.
            if (this is ViewGroup group)
                foreach (var child in group.Children.Where(c => c.Visibility == ViewStates.Visible))
                    child.Draw(canvas);
        }

        public T FindViewById<T>(int id) where T : View => (T)Find(id);

        internal virtual View Find(int id) => Id == id ? this : null;

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        public virtual bool OnTouchEvent(MotionEvent e) => false;

        internal bool TakesTouch => GetType().GetMethod(nameof(OnTouchEvent)).DeclaringType != typeof(View);

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
        }

        protected virtual void OnFinishInflate()
        {
        }

        protected virtual void OnAttachedToWindow()
        {
        }

        protected virtual void OnDetachedFromWindow()
        {
        }

        internal void FinishInflate() => OnFinishInflate();

        internal void DetachFromWindow() => OnDetachedFromWindow();
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2
    }

    /// <summary>A touch on the screen (the console's `sign` command makes them).</summary>
    public sealed class MotionEvent : Java.Lang.Object
    {
        readonly float _x;
        readonly float _y;

        internal MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            _x = x;
            _y = y;
        }

        public MotionEventActions Action { get; }

        public float GetX() => _x;

        public float GetY() => _y;
    }

    public class ViewGroup : View
    {
        internal readonly List<View> Children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public void AddView(View child)
        {
            // No check for an existing parent here; Android throws IllegalStateException when the
            // child already has one, and this stub leaves it listed in both groups.
            child.ParentGroup = this;
            Children.Add(child);
        }

        public void AddView(View child, LayoutParams @params)
        {
            child.LayoutParameters = @params;
            AddView(child);
        }

        public void RemoveView(View view)
        {
            if (Children.Remove(view))
                view.ParentGroup = null;
        }

        internal override View Find(int id) => base.Find(id) ?? Children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            /// <summary>
            /// The width and height are dropped here; Android keeps them on the params.
            /// </summary>
            public LayoutParams(int width, int height)
            {
            }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public int TopMargin { get; set; }

            public int RightMargin { get; set; }

            public int BottomMargin { get; set; }
        }
    }

    public class Window : Java.Lang.Object
    {
        internal Window(Context context)
        {
            DecorView = new DecorView(context);
        }

        public View DecorView { get; }
    }

    /// <summary>The activity's whole screen; drawn, it shows the console screen's text.</summary>
    sealed class DecorView : ViewGroup
    {
        public DecorView(Context context) : base(context)
        {
            Layout(0, 0, DeviceHost.ScreenWidth, DeviceHost.ScreenHeight);
        }

        protected override void OnDraw(Canvas canvas)
        {
            canvas.DrawColor(Color.White);
            using (var paint = new SKPaint { Color = SKColors.Black, TextSize = 12 * DeviceHost.Density, IsAntialias = true })
            {
                var y = paint.TextSize * 2;
                foreach (var line in DeviceHost.ScreenText.Split('\n'))
                {
                    canvas.Sk.DrawText(line, paint.TextSize, y, paint);
                    y += paint.TextSize * 1.4f;
                }
            }
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        internal const string AndroidNs = "http://schemas.android.com/apk/res/android";
        static readonly Dictionary<string, Type> _resourceTypes = new Dictionary<string, Type>();

        readonly Context _context;

        LayoutInflater(Context context) => _context = context;

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            // The layout's name is found by scanning the app's Resource.Layout fields for this id;
            // an unknown id or missing XML file throws Java.Lang.RuntimeException, where Android
            // throws Resources.NotFoundException.
            var name = AppResource("Layout")?.GetFields().FirstOrDefault(f => f.GetValue(null) is int v && v == resource)?.Name;
            var file = name == null ? null : DeviceHost.FindAppFile(System.IO.Path.Combine("Resources", "layout", name + ".xml"));
            if (file == null)
                throw new Java.Lang.RuntimeException($"Resource ID #0x{resource:x} ({name}) has no layout file");
            var view = Create(XDocument.Load(file).Root);
            if (root == null || !attachToRoot)
                return view;
            root.AddView(view);
            return root;
        }

        /// <summary>A tag names a widget (LinearLayout, TextView…) or a view class by its full name.</summary>
        View Create(XElement element)
        {
            var tag = element.Name.LocalName;
            // Only the Android.Widget and Android.Views names are tried for a short tag, so tags
            // such as merge or include find no type and throw here.
            var type = tag.Contains('.')
                ? AppDomain.CurrentDomain.GetAssemblies().SelectMany(Types).FirstOrDefault(t => string.Equals(t.FullName, tag, StringComparison.OrdinalIgnoreCase))
                : typeof(View).Assembly.GetType("Android.Widget." + tag) ?? typeof(View).Assembly.GetType("Android.Views." + tag);
            if (type == null)
                throw new Java.Lang.RuntimeException("Error inflating class " + tag);
            var attrs = new XmlAttributeSet(element);
            // When the view has no (Context, IAttributeSet) constructor the stub falls back to
            // (Context) and the XML attributes are lost; Android requires the two-argument
            // constructor and fails to inflate without it.
            var view = (View)(type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) }) is ConstructorInfo ctor
                ? ctor.Invoke(new object[] { _context, attrs })
                : Activator.CreateInstance(type, _context));
            foreach (var child in element.Elements())
                ((ViewGroup)view).AddView(Create(child));
            view.FinishInflate();
            return view;
        }

        static IEnumerable<Type> Types(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        /// <summary>A nested class (Layout, Id, String…) of the app's generated Resource class.</summary>
        static Type AppResource(string kind)
        {
            lock (_resourceTypes)
            {
                if (!_resourceTypes.TryGetValue(kind, out var type) || type == null)
                    _resourceTypes[kind] = type = AppDomain.CurrentDomain.GetAssemblies().Where(a => a != typeof(View).Assembly)
                        .SelectMany(Types).Where(t => t.Name == "Resource").Select(t => t.GetNestedType(kind)).FirstOrDefault(t => t != null);
                return type;
            }
        }

        internal static int ResourceId(string kind, string name) => AppResource(kind)?.GetField(name)?.GetValue(null) as int? ?? -1;

        sealed class XmlAttributeSet : IAttributeSet
        {
            readonly XElement _element;

            public XmlAttributeSet(XElement element) => _element = element;

            public string GetAttributeValue(string namespaceUri, string name) => _element.Attribute(XName.Get(name, namespaceUri ?? ""))?.Value;
        }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public enum ToastLength
    {
        Short = 0
    }

    public class Toast : Java.Lang.Object
    {
        string _text;

        /// <summary>
        /// The duration is ignored; Show only prints the text.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { _text = text };

        public void Show() => DeviceHost.Print("[toast] " + _text);
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            // The raw attribute text is kept, so a reference such as @string/name is not resolved
            // to its string as Android would.
            Text = attrs?.GetAttributeValue(LayoutInflater.AndroidNs, "text");
        }

        public string Text { get; set; }

        public Typeface Typeface { get; set; }

        /// <summary>
        /// Text color is ignored in this stub.
        /// </summary>
        public void SetTextColor(Color color)
        {
        }

        /// <summary>
        /// Text size is ignored in this stub.
        /// </summary>
        public void SetTextSize(ComplexUnitType unit, float size)
        {
        }

        public void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = tf;
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }

        public Button(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ImageView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs)
        {
        }

        /// <summary>
        /// The bitmap is ignored in this stub.
        /// </summary>
        public virtual void SetImageBitmap(Bitmap bm)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs)
        {
        }
    }

    public enum LayoutRules
    {
        AlignParentRight = 11,
        AlignParentBottom = 12,
        CenterHorizontal = 14
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }

        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int w, int h) : base(w, h)
            {
            }

            /// <summary>
            /// Rules are ignored in this stub.
            /// </summary>
            public void AddRule(LayoutRules verb)
            {
            }
        }
    }
}

namespace Android
{
    /// <summary>The framework's own resource ids.</summary>
    public sealed class Resource
    {
        public sealed class Color
        {
            public const int Transparent = 17170445;
        }
    }
}
