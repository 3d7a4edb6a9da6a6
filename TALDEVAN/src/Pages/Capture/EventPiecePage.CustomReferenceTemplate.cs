/*
 * Builds the row template for a list of custom references, where each row shows an icon glyph
 * beside the reference text and offers a destructive context action. That action hands the row's
 * item to the page view model's delete command. Styles are looked up in the page's resources
 * first, then in the application's.
 */
using TALDEVAN.i18n;
using Xamarin.Forms;

namespace TALDEVAN.Pages.Capture {
    
    
    public partial class EventPiecePage : EventPiecePageXaml {
        
        private DataTemplate CreateCustomReferenceTemplate() {
            return new DataTemplate(() => {
                var deleteItem = new MenuItem {
                    Text = TALDEVANResource.captureEventPageDeleteReference,
                    IsDestructive = true
                };
                // The source is the page itself, so the path reaches the page's view model and not
                // the row item, which is the cell's own binding context.
                deleteItem.SetBinding(MenuItem.CommandProperty, new Binding("BindingContext.DeleteCustomReferenceCommand", source: this));
                // The "." binding passes the row's bound item itself as the command parameter.
                deleteItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                
                var icon = new Label {
                    Text = "\uF02A",
                    Style = FindStyle("FontIcon"),
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 32
                };
                
                var referenceLabel = new Label {
                    Margin = new Thickness(10, 0, 0, 0)
                };
                referenceLabel.SetBinding(Label.TextProperty, new Binding("."));
                
                var cell = new ViewCell {
                    View = new StackLayout {
                        Padding = new Thickness(20, 0),
                        Orientation = StackOrientation.Horizontal,
                        Children = { icon, referenceLabel }
                    }
                };
                cell.ContextActions.Add(deleteItem);
                return cell;
            });
        }
        
        /// <summary>
        /// Page resources take priority over application resources. Returns null when the key is in
        /// neither, or when the value found is not a Style.
        /// </summary>
        private Style FindStyle(string key) {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value as Style;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as Style;
            return null;
        }
    }
}
