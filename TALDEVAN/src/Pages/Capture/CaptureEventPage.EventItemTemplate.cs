/*
 * Builds in code the list row for one captured event reference: a ViewCell with a destructive
 * context action and a horizontal row of icon and text labels. LoadDataTemplate creates a fresh
 * cell tree on each call. Most bindings read the row item, but the delete command and the chevron
 * rotation read the page element instead. Two helpers look up named elements and resources by
 * walking parentValues in array order, so parentValues and root must be set before
 * LoadDataTemplate runs. Resource lookup falls back to the application's resources.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using TALDEVAN.Models;
using TALDEVAN.Services;
using TALDEVAN.i18n;
using TALDEVAN.Pages.Capture;
using SkiaSharp;
namespace TALDEVAN.Pages.Capture
{
    public partial class CaptureEventPage
    {
        private sealed partial class EventItemTemplateLoader
        {
            /// <summary>
            /// Searched front to back by FindByName and FindResource, so the first match wins and
            /// earlier entries shadow later ones. Must be non-null before LoadDataTemplate runs,
            /// because both helpers enumerate it directly.
            /// </summary>
            internal object[] parentValues;
            /// <summary>
            /// Fallback binding source for page-level bindings when no element named "root" turns
            /// up in the name scopes of parentValues.
            /// </summary>
            internal CaptureEventPage root;

            /// <summary>
            /// Returns a new ViewCell per call, so each row owns its own controls and bindings;
            /// rows share only converter instances and looked-up resources.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var viewCell0 = new ViewCell();
                // This local shadows the root field; a named element found through parentValues
                // takes precedence over the page reference.
                var root = FindByName("root") ?? this.root;
                // The delete command lives on the page's binding context, not on the row item. The
                // binding therefore uses the element named "root", else the page, as its source.
                var binding1 = new Binding("BindingContext.DeleteReferenceCommand", BindingMode.Default, null, null, null, root);
                var menuItem0 = new MenuItem();
                menuItem0.SetBinding(MenuItem.CommandProperty, binding1);
                // "." passes the whole row item as the command parameter, so the page's delete
                // command receives the item to remove.
                var binding2 = new Binding(".");
                menuItem0.SetBinding(MenuItem.CommandParameterProperty, binding2);
                menuItem0.Text = i18n.ESPResource.captureEventPageDeleteReference;
                menuItem0.IsDestructive = true;
                viewCell0.ContextActions.Add(menuItem0);
                var stackLayout0 = new StackLayout();
                stackLayout0.Orientation = StackOrientation.Horizontal;
                stackLayout0.Padding = new Thickness(20, 0);
                var label0 = new Label();
                // SetDynamicResource keeps following the "FontIcon" resource if it is replaced
                // later, whereas the labels further down copy the style once through FindResource.
                label0.SetDynamicResource(VisualElement.StyleProperty, "FontIcon");
                label0.FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("32");
                var binding3 = new Binding("ScanResult.BarCodeType", BindingMode.OneWay, ScanTypetoIconConverter.Instance);
                label0.SetBinding(Label.TextProperty, binding3);
                label0.Margin = new Thickness(0);
                label0.VerticalOptions = (LayoutOptions)new LayoutOptionsConverter().ConvertFromInvariantString("Center");
                label0.VerticalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center");
                label0.WidthRequest = 35;
                label0.HorizontalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center");
                // label0 and label1 share one slot and both bind IsVisible to PiecesEnabled,
                // through different converters, so that flag decides which of the two icons
                // appears.
                var binding4 = new Binding("PiecesEnabled", BindingMode.OneWay, Bool2PercentInverseConverter.Instance);
                label0.SetBinding(Label.IsVisibleProperty, binding4);
                stackLayout0.Children.Add(label0);
                var label1 = new Label();
                label1.SetDynamicResource(VisualElement.StyleProperty, "FontIcon");
                label1.FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("28");
                label1.Text = "\uf1b3";
                // If "_eventRequiredColorConverter" is found nowhere, FindResource returns null,
                // and the binding then has no converter and passes the raw row item to TextColor.
                var binding5 = new Binding(".", BindingMode.OneWay, (IValueConverter)FindResource("_eventRequiredColorConverter"));
                label1.SetBinding(Label.TextColorProperty, binding5);
                label1.Margin = new Thickness(0);
                label1.VerticalOptions = (LayoutOptions)new LayoutOptionsConverter().ConvertFromInvariantString("Center");
                label1.VerticalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center");
                label1.WidthRequest = 35;
                label1.HorizontalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center");
                var binding6 = new Binding("PiecesEnabled", BindingMode.OneWay, Bool2PercentConverter.Instance);
                label1.SetBinding(Label.IsVisibleProperty, binding6);
                stackLayout0.Children.Add(label1);
                // The label text comes from converting the whole row item rather than one
                // property, so it can depend on several of the item's fields.
                var binding7 = new Binding(".", BindingMode.OneWay, EventSubmitModelConverter.Instance);
                var label2 = new Label();
                label2.SetBinding(Label.TextProperty, binding7);
                label2.LineBreakMode = LineBreakMode.TailTruncation;
                stackLayout0.Children.Add(label2);
                var stackLayout1 = new StackLayout();
                stackLayout1.Orientation = StackOrientation.Horizontal;
                // EndAndExpand makes this nested stack take the leftover width and pushes the
                // damage and photo icons toward the right edge.
                stackLayout1.HorizontalOptions = (LayoutOptions)new LayoutOptionsConverter().ConvertFromInvariantString("EndAndExpand");
                stackLayout1.VerticalOptions = (LayoutOptions)new LayoutOptionsConverter().ConvertFromInvariantString("CenterAndExpand");
                var label3 = new Label();
                // This style is read once at build time; if the key is missing, the null result
                // leaves the label with no style.
                label3.Style = (Style)FindResource("FontIcon");
                label3.FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("16");
                label3.Text = "\uf071";
                var binding8 = new Binding(".", BindingMode.Default, DamageIconNoPictureColor.Instance);
                label3.SetBinding(Label.TextColorProperty, binding8);
                label3.HorizontalOptions = (LayoutOptions)new LayoutOptionsConverter().ConvertFromInvariantString("End");
                label3.VerticalOptions = (LayoutOptions)new LayoutOptionsConverter().ConvertFromInvariantString("Center");
                label3.HorizontalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center");
                label3.VerticalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center");
                // The damage icon stays in the layout and only its opacity follows HasDamage, so
                // the row layout does not shift when the flag changes.
                var binding9 = new Binding("HasDamage", BindingMode.Default, Bool2OpacityConverter.Instance);
                label3.SetBinding(Label.OpacityProperty, binding9);
                label3.Margin = new Thickness(0);
                stackLayout1.Children.Add(label3);
                var label4 = new Label();
                label4.Style = (Style)FindResource("FontIcon");
                label4.FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("16");
                label4.Text = "\uf030";
                // Reuses the same opacity converter for a photo count; the "count" parameter is
                // passed to the converter alongside the value.
                var binding10 = new Binding("PhotosCountTotal", BindingMode.Default, Bool2OpacityConverter.Instance, "count");
                label4.SetBinding(Label.OpacityProperty, binding10);
                label4.HorizontalOptions = (LayoutOptions)new LayoutOptionsConverter().ConvertFromInvariantString("Start");
                label4.VerticalOptions = (LayoutOptions)new LayoutOptionsConverter().ConvertFromInvariantString("Center");
                label4.HorizontalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Start");
                label4.VerticalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center");
                label4.Margin = new Thickness(5, 0);
                stackLayout1.Children.Add(label4);
                stackLayout0.Children.Add(stackLayout1);
                // The piece count sits in a fixed 50-unit column, and WordWrap lets longer text
                // wrap instead of widening the row.
                var binding11 = new Binding(".", BindingMode.Default, EventPieceCountConverter.Instance);
                var label5 = new Label();
                label5.SetBinding(Label.TextProperty, binding11);
                label5.Margin = new Thickness(0);
                label5.HorizontalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center");
                label5.HorizontalOptions = (LayoutOptions)new LayoutOptionsConverter().ConvertFromInvariantString("Center");
                label5.WidthRequest = 50;
                label5.LineBreakMode = LineBreakMode.WordWrap;
                stackLayout0.Children.Add(label5);
                var label6 = new Label();
                label6.FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("17");
                label6.Text = "\uf054";
                // Color is a struct, so if "TranslucidBlack" is not found, unboxing the null
                // result throws NullReferenceException and the row is not built.
                label6.TextColor = (Color)FindResource("TranslucidBlack");
                label6.Style = (Style)FindResource("FontIcon");
                label6.Margin = new Thickness(5, 0, 0, 0);
                label6.VerticalOptions = (LayoutOptions)new LayoutOptionsConverter().ConvertFromInvariantString("Center");
                label6.VerticalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center");
                // The rotation follows the page element's FlowDirection, not the item, so the
                // chevron updates when the page's direction changes.
                var binding13 = new Binding("FlowDirection", BindingMode.Default, ArabicRotationConverter.Instance, null, null, root);
                label6.SetBinding(Label.RotationProperty, binding13);
                stackLayout0.Children.Add(label6);
                viewCell0.View = stackLayout0;
                return viewCell0;
            }

            /// <summary>
            /// Returns the first non-null match from the name scopes of the BindableObject entries
            /// in parentValues. It skips other entries and returns null when nothing matches, which
            /// lets the caller fall back to the root field.
            /// </summary>
            private object FindByName(string name)
            {
                foreach (var value in parentValues)
                {
                    if (value is BindableObject bindable)
                    {
                        // Objects without a name scope yield null here, and ?. skips them instead
                        // of throwing.
                        var found = NameScope.GetNameScope(bindable)?.FindByName(name);
                        if (found != null)
                            return found;
                    }
                }
                return null;
            }

            /// <summary>
            /// Checks each VisualElement's own Resources in parentValues order and then
            /// Application.Current. It returns null if nothing matches or no application exists, so
            /// callers that cast to a struct must have the key defined.
            /// </summary>
            private object FindResource(string key)
            {
                foreach (var value in parentValues)
                {
                    if (value is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var resource))
                        return resource;
                }
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appResource))
                    return appResource;
                return null;
            }
        }
    }
}
