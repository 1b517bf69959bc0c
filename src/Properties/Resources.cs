using System.Drawing;

namespace EldeLio.Properties
{
    /// <summary>
    /// The program's icons and images. No artwork ships with this build, so each one is a blank,
    /// fully transparent 16x16 placeholder made in code; callers use them exactly as they would
    /// use embedded resources (e.g. new Icon(Resources.W_icon, 16, 16).ToBitmap()).
    /// </summary>
    internal static class Resources
    {
        private static Icon _blankIcon;

        /// <summary>
        /// One blank icon, made once from a transparent bitmap. Icon.FromHandle works both on
        /// Windows and under Mono; the icon is never disposed, so its handle lives as long as the
        /// program.
        /// </summary>
        private static Icon BlankIcon
        {
            get
            {
                if (_blankIcon == null)
                {
                    using (Bitmap bitmap = new Bitmap(16, 16))
                    {
                        _blankIcon = Icon.FromHandle(bitmap.GetHicon());
                    }
                }
                return _blankIcon;
            }
        }

        // Each image property returns a new bitmap, as a designer-generated resource class does,
        // so a caller may dispose the one it got.
        private static Bitmap BlankBitmap => new Bitmap(16, 16);

        internal static Icon W_icon => BlankIcon;
        internal static Icon C_icon => BlankIcon;
        internal static Icon Options_icon => BlankIcon;
        internal static Icon D_BLUE => BlankIcon;
        internal static Icon Linking_groups => BlankIcon;
        internal static Icon StockRace => BlankIcon;
        internal static Icon ai_assistant => BlankIcon;

        internal static Bitmap speaker => BlankBitmap;
        internal static Bitmap speaker_mute => BlankBitmap;
        internal static Bitmap play => BlankBitmap;
        internal static Bitmap pause => BlankBitmap;
    }
}
