using System.Drawing;

namespace QBNeedles.Properties
{
    /// <summary>
    /// The images the windows use, as blank placeholders made in code.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Glyph of the check grid's delete button: a blank 16x16 image.
        /// </summary>
        internal static Bitmap Trash_16
        {
            get { return new Bitmap(16, 16); }
        }

        /// <summary>
        /// Tray and window icon: a blank 16x16 icon.
        /// </summary>
        internal static Icon TrayIcon
        {
            get { return Icon.FromHandle(new Bitmap(16, 16).GetHicon()); }
        }
    }
}
