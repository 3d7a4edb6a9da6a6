// Stand-in for UnityEngine's immediate-mode GUI (GUI, GUILayout, GUIStyle): each call prints what it
// draws, one line per control, and numbers the controls of a frame; a click, slider value or text the
// host gives for control N is what that control returns in the next frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    internal static class Imgui
    {
        internal static TextWriter Out = Console.Out;
        /// <summary>The host's input for the next frame: control number to a value (null for a click).</summary>
        internal static readonly Dictionary<int, string> Actions = new Dictionary<int, string>();
        internal static int Indent;
        private static int _controls;
        private static StringBuilder _row;
        private static readonly Stack<bool> _boxes = new Stack<bool>();

        internal static void EndFrame()
        {
            _controls = 0;
            Actions.Clear();
        }

        internal static bool Act(out int number, out string value)
        {
            number = ++_controls;
            return Actions.TryGetValue(number, out value);
        }

        internal static void Print(string text)
        {
            if (_row != null)
                _row.Append(text).Append(' ');
            else
                Out.WriteLine(new string(' ', Indent) + text);
        }

        internal static void BeginRow() => _row = new StringBuilder();

        internal static void EndRow()
        {
            var row = _row.ToString().TrimEnd();
            _row = null;
            Print(row);
        }

        internal static void BeginBox(string style)
        {
            _boxes.Push(style == "box");
            if (style == "box")
                Print("box:");
            Indent += _boxes.Peek() ? 2 : 0;
        }

        internal static void EndBox() => Indent -= _boxes.Pop() ? 2 : 0;

        internal static string Tint(Color color) => color.Equals(Color.white) ? "" : " " + color;
    }

    public sealed class GUIStyleState
    {
        public Color textColor;
    }

    public sealed class GUIStyle
    {
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();
    }

    public sealed class GUILayoutOption
    {
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static Color color { get; set; } = Color.white;

        public static Color backgroundColor { get; set; } = Color.white;

        /// <summary>
        /// Unity returns the window's rectangle after the user has dragged it. Here it comes back
        /// as given, so a window never moves.
        /// </summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            Imgui.Print(FormattableString.Invariant($"window {id} \"{text}\" at ({clientRect.x},{clientRect.y}) {clientRect.width}x{clientRect.height}"));
            Imgui.Indent += 2;
            func(id);
            Imgui.Indent -= 2;
            return clientRect;
        }

        /// <summary>The console cannot drag a window: nothing to draw.</summary>
        public static void DragWindow(Rect position)
        {
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            Imgui.Print(FormattableString.Invariant($"label \"{text}\" {style.normal.textColor} size {style.fontSize} at ({position.x:0.#},{position.y:0.#})"));
        }
    }

    public static class GUILayout
    {
        /// <summary>
        /// Nothing scrolls here: the position comes back unchanged and EndScrollView does nothing,
        /// whereas Unity's scroll view clips its contents and takes the user's scrolling.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition) => scrollPosition;

        public static void EndScrollView()
        {
        }

        public static void BeginVertical(string style = null) => Imgui.BeginBox(style);

        public static void EndVertical() => Imgui.EndBox();

        public static void BeginHorizontal() => Imgui.BeginRow();

        public static void EndHorizontal() => Imgui.EndRow();

        /// <summary>
        /// Unity leaves a gap of that many pixels. Here the float is cast down first and then
        /// divided by 5, so Space(12) prints 2 spaces.
        /// </summary>
        public static void Space(float pixels) => Imgui.Print(new string(' ', (int)pixels / 5));

        public static void Label(string text, params GUILayoutOption[] options) => Imgui.Print(text + Imgui.Tint(GUI.color));

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
        {
            if (Imgui.Act(out int number, out _))
                value = !value;
            Imgui.Print($"[{number}] [{(value ? "x" : " ")}] {text.TrimStart()}");
            return value;
        }

        public static float HorizontalSlider(float value, float leftValue, float rightValue)
        {
            if (Imgui.Act(out int number, out string typed) && float.TryParse(typed, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float slid))
                value = Math.Clamp(slid, leftValue, rightValue);
            Imgui.Print(FormattableString.Invariant($"[{number}] slider {value:0.##} ({leftValue}..{rightValue})"));
            return value;
        }

        public static string TextField(string text, int maxLength)
        {
            if (Imgui.Act(out int number, out string typed))
                text = typed.Length > maxLength ? typed.Substring(0, maxLength) : typed;
            Imgui.Print($"[{number}] field \"{text}\" (max {maxLength})");
            return text;
        }

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            bool clicked = Imgui.Act(out int number, out _);
            Imgui.Print($"[{number}] button \"{text}\" {GUI.backgroundColor}");
            return clicked;
        }

        /// <summary>
        /// These options carry nothing and every control ignores them, whereas Unity sizes controls
        /// by them.
        /// </summary>
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption();

        public static GUILayoutOption Width(float width) => new GUILayoutOption();

        public static GUILayoutOption Height(float height) => new GUILayoutOption();
    }
}
