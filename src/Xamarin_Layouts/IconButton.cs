using Xamarin.Forms;

namespace Xamarin_Layouts
{
    /// <summary>
    /// A Button whose Text is a glyph of the FontAwesome font, e.g. FontAwesomeNames.FABarcode.
    /// </summary>
    public class IconButton : Button
    {
        public IconButton()
        {
            FontFamily = "FontAwesome";
        }
    }

    /// <summary>
    /// FontAwesome glyphs used by the pages.
    /// </summary>
    public static class FontAwesomeNames
    {
        public static readonly string FABarcode = "\uf02a";
    }
}
