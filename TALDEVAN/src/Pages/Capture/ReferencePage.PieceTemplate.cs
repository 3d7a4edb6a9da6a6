/*
 * Builds, in code, the list row that the reference page uses for each captured piece.
 * CreatePieceTemplate returns a DataTemplate whose factory makes a new ViewCell per item, with a
 * delete context action, a scan-type icon, the piece label and number, a group of state icons and
 * a trailing arrow. Two helpers supply shared parts: FindStaticResource looks up styles and
 * colors, and CreateStateIcon builds each colored state icon.
 */
namespace TALDEVAN.Pages.Capture {
    #region Using Directives
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    using TALDEVAN.Models;
    using TALDEVAN.i18n;
    #endregion
    

    public partial class ReferencePage : ReferencePageXaml {

        /// <summary>
        /// Looks in the page's own resources first and falls back to the application's. The
        /// fallback uses the dictionary indexer, so a key missing from both throws instead of
        /// returning null.
        /// </summary>
        private object FindStaticResource(string key) {
            if (Resources != null && Resources.TryGetValue(key, out var value)) {
                return value;
            }
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// The style is read once when the icon is built, while the text color stays bound to the
        /// item's state property through the converter.
        /// </summary>
        private Label CreateStateIcon(string glyph, string colorPath) {
            var icon = new Label {
                FontSize = 16,
                Text = glyph,
                Style = (Style)FindStaticResource("FontIcon"),
                VerticalTextAlignment = TextAlignment.Center
            };
            icon.SetBinding(Label.TextColorProperty, new Binding(colorPath, BindingMode.OneWay, StateColorToColorConverter.Instance));
            return icon;
        }

        private DataTemplate CreatePieceTemplate() {
            // The factory runs for each cell the list creates, so every row gets its own controls
            // and its own handler subscription.
            return new DataTemplate(() => {
                var cell = new ViewCell();

                var deleteItem = new MenuItem {
                    Text = ESPResource.historyPageBtnDelete,
                    IsDestructive = true
                };
                // One handler serves every row, so it must work out which piece to delete from the
                // sender.
                deleteItem.Clicked += DeletePieceClicked;
                cell.ContextActions.Add(deleteItem);

                var row = new StackLayout {
                    Padding = new Thickness(20, 0),
                    VerticalOptions = LayoutOptions.Center,
                    Orientation = StackOrientation.Horizontal
                };

                var scanTypeIcon = new Label {
                    FontSize = 32,
                    Margin = new Thickness(0, 0, 5, 0),
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    WidthRequest = 35,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                scanTypeIcon.SetBinding(Label.TextProperty, new Binding("Piece.ScanResult.BarCodeType", BindingMode.OneWay, ScanTypetoIconConverter.Instance));
                // Unlike the other icons, this style is set as a dynamic resource, so it follows
                // later changes to "FontIcon".
                scanTypeIcon.SetDynamicResource(VisualElement.StyleProperty, "FontIcon");
                row.Children.Add(scanTypeIcon);

                row.Children.Add(new Label {
                    Text = ESPResource.ReferencePagePieceLbl,
                    Margin = new Thickness(0)
                });

                var pieceNumber = new Label { Margin = new Thickness(0) };
                pieceNumber.SetBinding(Label.TextProperty, new Binding("PieceNumber", BindingMode.OneWay));
                row.Children.Add(pieceNumber);

                var states = new StackLayout {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    Orientation = StackOrientation.Horizontal
                };

                var damageIcon = CreateStateIcon("\uF071", "DamageStateColor");
                // Only this state icon has its visibility bound to DamageKey. The other three are
                // always shown.
                damageIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("DamageKey", BindingMode.OneWay, IsNotNullToBoolConverter.Instance));
                states.Children.Add(damageIcon);
                states.Children.Add(CreateStateIcon("\uF24E", "WeightStateColor"));
                states.Children.Add(CreateStateIcon("\uF030", "FirstAttachmentStateColor"));
                // The two attachment icons share one glyph and differ only in the color property
                // they bind to.
                states.Children.Add(CreateStateIcon("\uF030", "SecondAttachmentStateColor"));
                row.Children.Add(states);

                var arrow = new Label {
                    FontSize = 17,
                    Text = "\uF054",
                    TextColor = (Color)FindStaticResource("TranslucidBlack"),
                    Style = (Style)FindStaticResource("FontIcon"),
                    Margin = new Thickness(35, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // Because the source is the page, not the row item, the rotation follows the
                // page's FlowDirection.
                arrow.SetBinding(VisualElement.RotationProperty, new Binding("FlowDirection", converter: ArabicRotationConverter.Instance, source: this));
                row.Children.Add(arrow);

                cell.View = row;
                return cell;
            });
        }
    }
}
