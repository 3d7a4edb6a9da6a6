using Xamarin.Forms;

namespace TALDEVAN.Controls
{
    /// <summary>
    /// A tile's title: bold, in the tiles' header style.
    /// </summary>
    public class TileHeader : Label
    {
        public TileHeader()
        {
            SetDynamicResource(StyleProperty, "TileHeaderStyle");
            FontAttributes = FontAttributes.Bold;
        }
    }
}
