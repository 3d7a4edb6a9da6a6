// Stand-in for the Android renderer of Xamarin.Forms: the device's screen is the console. It prints the page
// in front with numbered elements whenever it changes, shows alerts and action sheets, and carries
// out the user's commands (tap, type, pick, toggle, select, sign, menu; back, scan, network, sleep, resume, quit go to the device).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Xamarin.Forms.Internals;
using Activity = Android.App.Activity;
using AButton = Android.Widget.Button;
using AImageView = Android.Widget.ImageView;
using MotionEvent = Android.Views.MotionEvent;
using MotionEventActions = Android.Views.MotionEventActions;
using ATextView = Android.Widget.TextView;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;
using AViewStates = Android.Views.ViewStates;
using DeviceHost = Android.Runtime.DeviceHost;

namespace Xamarin.Forms.Platform.Android
{
    static class ConsoleScreen
    {
        const string Usage = "tap N | type N text | pick N i | toggle N | select N | sign N x1,y1 x2,y2 ... | menu | back | scan CODE [symbology] | network off|on | sleep | resume | quit";

        static readonly Dictionary<int, object> _targets = new Dictionary<int, object>();
        static readonly Queue<Dialog> _dialogs = new Queue<Dialog>();
        static readonly HashSet<Page> _appeared = new HashSet<Page>();
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> _renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
        static HashSet<IVisualElementRenderer> _shownRenderers = new HashSet<IVisualElementRenderer>();
        static StringBuilder _text;
        static string _shown;
        static Dialog _shownDialog;

        public static Activity Activity { get; set; }

        /// <summary>A list row: its list, group (-1 ungrouped), index and cell.</summary>
        sealed class Row
        {
            public ListView List;
            public int Group;
            public int Index;
            public Cell Cell;
            public object Item;
        }

        public static void Open()
        {
            var owner = typeof(ConsoleScreen);
            // Alerts and action sheets wait in a queue and are answered on the console, with an
            // option's number or with back to cancel. On Android, Xamarin.Forms shows a native
            // dialog instead.
            MessagingCenter.Subscribe<Page, AlertArguments>(owner, Page.AlertSignalName, (_, a) => Show(new Dialog
            {
                Text = $"{a.Title}\n{a.Message}",
                Options = a.Accept == null ? new[] { a.Cancel } : new[] { a.Accept, a.Cancel },
                Answer = i => a.SetResult(a.Accept != null && i == 0),
                Cancel = () => a.SetResult(false)
            }));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(owner, Page.ActionSheetSignalName, (_, a) =>
            {
                var options = a.Buttons.Append(a.Destruction).Append(a.Cancel).Where(o => o != null).ToArray();
                Show(new Dialog { Text = a.Title, Options = options, Answer = i => a.SetResult(options[i]), Cancel = () => a.SetResult(a.Cancel) });
            });
            DeviceHost.Idle = Refresh;
            DeviceHost.Command = Command;
            DeviceHost.Print("(console screen: " + Usage + ")");
        }

        sealed class Dialog
        {
            public string Text;
            public string[] Options;
            public Action<int> Answer;
            public Action Cancel;

            public override string ToString() => "+-- " + Text.Replace("\n", "\n| ")
                + "\n| " + string.Join("   ", Options.Select((o, i) => $"{i + 1} = {o}"));
        }

        static void Show(Dialog dialog) => DeviceHost.Post(() => _dialogs.Enqueue(dialog));

        static bool AnswerDialog(string line)
        {
            var dialog = _dialogs.Peek();
            if (line == "quit")
                return false;
            if (line == "back")
                dialog.Cancel();
            else if (int.TryParse(line, out var n) && n >= 1 && n <= dialog.Options.Length)
                dialog.Answer(n - 1);
            else
            {
                DeviceHost.Print("(answer with the number of an option)");
                return true;
            }
            _dialogs.Dequeue();
            return true;
        }

        /// <summary>Back as Android's platform does it: the page in front first, then a modal page closes.</summary>
        public static bool SendBackButtonPressed()
        {
            var main = Application.Current?.MainPage;
            if (main == null)
                return false;
            var modals = main.Navigation.ModalStack;
            if ((modals.LastOrDefault() ?? main).SendBackButtonPressed())
                return true;
            if (modals.Count == 0)
                return false;
            main.Navigation.PopModalAsync();
            return true;
        }

        #region Drawing

        /// <summary>The pages shown, from the root to the one in front (a flyout's menu while it is open).</summary>
        static List<Page> ShownPages()
        {
            var pages = new List<Page>();
            var main = Application.Current?.MainPage;
            for (var page = main?.Navigation.ModalStack.LastOrDefault() ?? main; page != null;)
            {
                pages.Add(page);
                page = page switch
                {
                    NavigationPage n => n.CurrentPage,
                    FlyoutPage f => f.IsPresented ? f.Flyout : f.Detail,
                    _ => null
                };
            }
            return pages;
        }

        static void Refresh()
        {
            if (DeviceHost.Sleeping)
            {
                _shown = null;
                return;
            }
            _targets.Clear();
            _text = new StringBuilder();
            var shownRenderers = _shownRenderers;
            _shownRenderers = new HashSet<IVisualElementRenderer>();
            if (Activity == null || Activity != DeviceHost.TopActivity)
            {
                var top = DeviceHost.TopActivity;
                _text.AppendLine($"== {top?.GetType().Name} ==");
                if (top != null)
                    Native(top.Window.DecorView, "");
            }
            else
                DrawPages();
            foreach (var renderer in shownRenderers.Except(_shownRenderers))
            {
                renderer.ViewGroup.DetachFromWindow();
                _renderers.Remove(renderer.Element);
            }
            var text = _text.ToString();
            var dialog = _dialogs.Count > 0 ? _dialogs.Peek() : null;
            if (text != _shown)
                DeviceHost.Print(text.TrimEnd());
            if (dialog != null && (text != _shown || dialog != _shownDialog))
                DeviceHost.Print(dialog.ToString());
            _shown = DeviceHost.ScreenText = text;
            _shownDialog = dialog;
        }

        static void DrawPages()
        {
            var pages = ShownPages();
            if (pages.Count == 0)
                return;
            foreach (var page in _appeared.Except(pages).ToList())
            {
                _appeared.Remove(page);
                page.SendDisappearing();
            }
            var metrics = Activity.Resources.DisplayMetrics;
            foreach (var page in pages.Where(_appeared.Add))
            {
                foreach (var element in new[] { page }.Concat(((IElementController)page).Descendants()).OfType<VisualElement>())
                    element.IsPlatformEnabled = true;
                page.SendAppearing();
                page.Layout(new Rectangle(0, 0, metrics.WidthPixels / metrics.Density, metrics.HeightPixels / metrics.Density));
                page.ForceLayout();
            }
            var front = pages.Last();
            var where = Application.Current.MainPage.Navigation.ModalStack.Count > 0 ? " (modal)" : pages.OfType<FlyoutPage>().Any(f => f.IsPresented) ? " (menu)" : "";
            _text.AppendLine($"== {front.Title}{where}{(front.IsBusy ? " (busy)" : "")} ==");
            Walk(front, "", false);
            foreach (var item in pages.SelectMany(p => p.ToolbarItems))
                Line("", item, "toolbar: " + item.Text + Disabled(((IMenuItemController)item).IsEnabled));
        }

        static void Line(string indent, object target, string text)
        {
            var n = _targets.Count + 1;
            _targets[n] = target;
            _text.AppendLine($"{indent}[{n}] {text}");
        }

        static string Disabled(bool enabled) => enabled ? "" : " (disabled)";

        static string OnOff(bool on) => on ? "on" : "off";

        static string LabelText(Label label) => Glyphs(label.FormattedText == null ? label.Text : string.Concat(label.FormattedText.Spans.Select(s => s.Text)));

        /// <summary>Icon-font glyphs (private-use characters) print as their code, e.g. [f030].</summary>
        static string Glyphs(string text) => text == null ? null
            : string.Concat(text.Select(c => c >= '\uE000' && c <= '\uF8FF' ? $"[{(int)c:x4}]" : c.ToString()));

        /// <summary>Hidden, or drawn fully transparent.</summary>
        static bool Unseen(VisualElement v) => !v.IsVisible || v.Opacity == 0;

        /// <summary>The labels' texts under an element, as one line.</summary>
        static string Texts(Element element)
        {
            if (element is VisualElement v && Unseen(v))
                return "";
            if (element is Label label)
                return LabelText(label);
            return string.Join(" | ", ((IElementController)element).LogicalChildren.Select(Texts).Where(t => !string.IsNullOrEmpty(t)));
        }

        static void Walk(Element element, string indent, bool labelsShown)
        {
            if (element is VisualElement visual)
            {
                visual.IsPlatformEnabled = true;
                if (Unseen(visual))
                    return;
            }
            if (element is View view && Renderer(view) is IVisualElementRenderer renderer)
            {
                Native(renderer.ViewGroup, indent);
                return;
            }
            var tappable = element is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
            var text = element switch
            {
                NativeViewWrapper wrapper => Native(wrapper.NativeView, indent),
                Label label => labelsShown || tappable ? null : "label: " + LabelText(label),
                Entry entry => $"entry \"{entry.Placeholder}\": {(entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? "***" : entry.Text)}",
                Button button => "button: " + Glyphs(button.Text),
                Switch toggle => "switch: " + OnOff(toggle.IsToggled),
                Picker picker => $"picker \"{picker.Title}\": {(picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : "-")}   ("
                    + string.Join("  ", picker.Items.Select((item, i) => $"{i + 1}={item}")) + ")",
                DatePicker date => $"date: {date.Date:d}",
                TimePicker time => $"time: {time.Time}",
                Image _ => "[image]",
                ActivityIndicator spinner => spinner.IsRunning ? "(working...)" : null,
                ListView list => ListRows(list, indent),
                _ => null
            };
            if (tappable)
                text = text == null ? "tappable: " + Texts(element) : text + " (tappable)";
            if (text != null && text.Length > 0)
                Line(indent, element, text + (element is VisualElement ve ? Disabled(ve.IsEnabled) : ""));
            if (text == null || tappable && !(element is Label))
                foreach (var child in ((IElementController)element).LogicalChildren)
                    Walk(child, tappable ? indent + "  " : indent, labelsShown || tappable);
        }

        /// <summary>A ListView's rows from its cells (the labels of each as one line), with their context actions.</summary>
        static string ListRows(ListView list, string indent)
        {
            var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (list.HeaderElement is View header)
                Walk(header, indent, false);
            if (cells.Count == 0)
                _text.AppendLine(indent + "(empty list)");
            for (var g = 0; g < cells.Count; g++)
            {
                if (!list.IsGroupingEnabled)
                {
                    CellRow(list, -1, g, cells[g], indent);
                    continue;
                }
                var group = cells.GetGroup(g);
                _text.AppendLine($"{indent}-- {(group.HeaderContent == null ? group.Name : CellText(group.HeaderContent))} --");
                for (var i = 0; i < group.Count; i++)
                    CellRow(list, g, i, group[i], indent);
            }
            if (list.FooterElement is View footer)
                Walk(footer, indent, false);
            return "";
        }

        static string CellText(Cell cell) => cell switch
        {
            TextCell text => string.Join(" | ", new[] { text.Text, text.Detail }.Where(t => !string.IsNullOrEmpty(t))),
            ViewCell view => view.View == null ? "" : Texts(view.View),
            _ => cell.BindingContext?.ToString()
        };

        static void CellRow(ListView list, int group, int index, Cell cell, string indent)
        {
            var selected = list.SelectedItem != null && Equals(list.SelectedItem, cell.BindingContext) ? " (selected)" : "";
            Line(indent, new Row { List = list, Group = group, Index = index, Cell = cell, Item = cell.BindingContext }, "* " + CellText(cell) + selected);
            if (cell is ViewCell viewCell && viewCell.View != null)
                Walk(viewCell.View, indent + "    ", true);
            foreach (var action in cell.ContextActions)
                Line(indent + "    ", action, "action: " + action.Text);
        }

        static IVisualElementRenderer Renderer(View view)
        {
            if (!_renderers.TryGetValue(view, out var renderer))
            {
                var type = Registrar.Registered.GetHandlerType(view.GetType());
                if (type == null || !typeof(IVisualElementRenderer).IsAssignableFrom(type))
                    return null;
                renderer = (IVisualElementRenderer)Activator.CreateInstance(type, Activity);
                renderer.SetElement(view);
                renderer.ViewGroup.Layout(0, 0, DeviceHost.ScreenWidth, DeviceHost.ScreenHeight);
                _renderers.Add(view, renderer);
            }
            _shownRenderers.Add(renderer);
            return renderer;
        }

        /// <summary>A native view tree: text views (buttons and clickable ones tappable), images, groups.</summary>
        static string Native(AView view, string indent)
        {
            if (view == null || view.Visibility != AViewStates.Visible)
                return "";
            var tappable = view.Clickable ? " (tappable)" : "";
            if (view.TakesTouch)
                Line(indent, view, "drawing area: sign N x1,y1 x2,y2 ... draws a stroke");
            switch (view)
            {
                case AButton button:
                    Line(indent, view, "button: " + Glyphs(button.Text));
                    break;
                case ATextView text:
                    Line(indent, view, "text: " + Glyphs(text.Text) + tappable);
                    break;
                case AImageView _:
                    Line(indent, view, "[image]" + tappable);
                    break;
                case AViewGroup group:
                    if (tappable.Length > 0)
                        Line(indent, view, "tappable:");
                    foreach (var child in group.Children)
                        Native(child, indent);
                    break;
                default:
                    Line(indent, view, $"[{view.GetType().Name}]{tappable}");
                    break;
            }
            return "";
        }

        #endregion

        #region Commands

        static bool Command(string line)
        {
            if (_dialogs.Count > 0)
                return AnswerDialog(line);
            if (DeviceHost.Sleeping)
                return false;
            var words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return false;
            if (words[0] == "menu")
            {
                var flyout = ShownPages().OfType<FlyoutPage>().FirstOrDefault();
                if (flyout == null)
                    DeviceHost.Print("(this page has no menu)");
                else
                    flyout.IsPresented = !flyout.IsPresented;
                return true;
            }
            if (words[0] == "help")
            {
                DeviceHost.Print(Usage);
                return true;
            }
            if (!new[] { "tap", "type", "pick", "toggle", "select", "sign" }.Contains(words[0]))
                return false;
            if (words.Length < 2 || !int.TryParse(words[1], out var n) || !_targets.TryGetValue(n, out var target))
            {
                DeviceHost.Print("(no element with that number)");
                return true;
            }
            if (target is VisualElement visual && !visual.IsEnabled || target is MenuItem menuItem && !((IMenuItemController)menuItem).IsEnabled)
            {
                DeviceHost.Print("(that element is disabled)");
                return true;
            }
            var argument = words.Length > 2 ? words[2] : "";
            var done = words[0] switch
            {
                "tap" => Tap(target),
                "type" => Type(target, argument),
                "pick" => target is Picker picker && int.TryParse(argument, out var i) && i >= 0 && i <= picker.Items.Count && Run(() => picker.SelectedIndex = i - 1),
                "toggle" => Toggle(target),
                "sign" => target is AView pad && Sign(pad, argument),
                _ => target is Row row && Run(() => row.List.SelectedItem = row.Item)
            };
            if (!done)
                DeviceHost.Print($"(element {n} cannot do '{words[0]}')");
            return true;
        }

        static bool Run(Action action)
        {
            action();
            return true;
        }

        static bool Tap(object target) => target switch
        {
            View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any() => Run(() =>
            {
                foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                    tap.SendTapped(view);
            }),
            IButtonController button => Run(() =>
            {
                button.SendPressed();
                button.SendReleased();
                button.SendClicked();
            }),
            MenuItem item => Run(((IMenuItemController)item).Activate),
            Entry entry => Run(((IEntryController)entry).SendCompleted),
            Row row when row.Group < 0 => Run(() => row.List.NotifyRowTapped(row.Index, row.Cell)),
            Row row => Run(() => row.List.NotifyRowTapped(row.Group, row.Index, row.Cell)),
            AView native => native.PerformClick(),
            _ => false
        };

        static bool Type(object target, string text) => target switch
        {
            InputView input => Run(() =>
            {
                ((IElementController)input).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                // The whole text replaces the old text in one assignment, so TextChanged fires
                // once. Typing on Android changes the text key by key.
                input.Text = text;
                ((IElementController)input).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            }),
            DatePicker date when DateTime.TryParse(text, out var day) => Run(() => date.Date = day),
            TimePicker time when TimeSpan.TryParse(text, out var clock) => Run(() => time.Time = clock),
            _ => false
        };

        /// <summary>One stroke through the points (pixels of the view): down, moves, up.</summary>
        static bool Sign(AView view, string argument)
        {
            var points = new List<(float x, float y)>();
            foreach (var p in argument.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split(',')))
            {
                if (p.Length != 2 || !float.TryParse(p[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var x) || !float.TryParse(p[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var y))
                    return false;
                points.Add((x, y));
            }
            if (points.Count < 2)
                return false;
            for (var i = 0; i < points.Count; i++)
                view.OnTouchEvent(new MotionEvent(i == 0 ? MotionEventActions.Down : i == points.Count - 1 ? MotionEventActions.Up : MotionEventActions.Move, points[i].x, points[i].y));
            return true;
        }

        static bool Toggle(object target) => target switch
        {
            Switch toggle => Run(() => toggle.IsToggled = !toggle.IsToggled),
            _ => false
        };

        #endregion
    }
}
