/*
 * Derives a palette of WPF colors and frozen brushes for list items, context menus and glass
 * accents from one base color. The static constructor takes the platform's Aero glass color and
 * calls Reset. Reset may replace that color with a per-user registry override, keeps only its hue
 * and saturation, and builds every color from them at fixed brightness and transparency levels.
 * The brush properties wrap the current colors on each read, so a later Reset or a set color is
 * seen by the next brush read.
 */
namespace Installer.DORLADOR
{
    using Microsoft.Win32;
    using System.Windows.Media;

    public class AppColors
    {
        #region statics

        /// <summary>
        /// Platform glass color, read once at type initialization; each run of Reset starts from
        /// it.
        /// </summary>
        public static System.Drawing.Color AeroGlassColor;

        static AppColors()
        {
            AeroGlassColor = PlatformApi.GetAeroGlassColor();
            // Reset reads AeroGlassColor as its default, so it must run after that field is set.
            Reset();
        }
        #endregion statics

        public static Color ListItemColor { get; set; }
        public static Color AlternativeListItemColor { get; set; }

        public static Color ListItemSelectionColor { get; set; }
        public static Color ListItemHoverColor { get; set; }

        public static Color ListItemInactiveSelectionColor { get; set; }
        public static Color ListItemInactiveHoverColor { get; set; }

        public static Color ContextMenuTextColor { get; set; }
        public static Color ContextMenuBackColor { get; set; }

        /// <summary>
        /// Each read builds a new frozen brush from the current color, so the brush never lags
        /// behind the color, but every read returns a different object.
        /// </summary>
        public static Brush ListItemBrush { get { return GetBrush(ListItemColor); } }
        public static Brush AlternativeListItemBrush { get { return GetBrush(AlternativeListItemColor); } }

        public static Brush ListItemSelectionBrush { get { return GetBrush(ListItemSelectionColor); } }
        public static Brush ListItemHoverBrush { get { return GetBrush(ListItemHoverColor); } }

        public static Brush ContextMenuTextBrush { get { return GetBrush(ContextMenuTextColor); } }
        public static Brush ContextMenuBackBrush { get { return GetBrush(ContextMenuBackColor); } }

        public static Color GlassColorLight { get; set; }
        public static Color GlassColorLight2 { get; set; }

        public static Brush GlassColorLightBrush { get { return GetBrush(GlassColorLight); } }
        public static Brush GlassColorLight2Brush { get { return GetBrush(GlassColorLight2); } }

        public static void Reset()
        {
            // The registry default is the glass color's own ARGB as a string, so an absent value
            // parses back to the glass color. An override equal to Transparent's ARGB counts as no
            // override. Any failure while reading, including a missing key, lands in the empty
            // catch and keeps the glass color.
            System.Drawing.Color skinningColor = AeroGlassColor;
            int newglasscolor = AeroGlassColor.ToArgb();

            try
            {
                string overrideText = null;
                using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\SpeedRunner"))
                {
                    overrideText = key.GetValue("UI-General-OverrideAeroGlassColor", newglasscolor.ToString()).ToString();
                }
                if (int.TryParse(overrideText, out newglasscolor))
                {
                    if (newglasscolor != System.Drawing.Color.Transparent.ToArgb())
                    {
                        skinningColor = System.Drawing.Color.FromArgb(newglasscolor);
                    }
                }
            }
            catch
            {
            }

            // Only hue and saturation of the chosen color carry over; its brightness is dropped,
            // and each color below supplies its own third argument.
            float hue = skinningColor.GetHue();
            float saturation = skinningColor.GetSaturation();

            GlassColorLight = Utility.ColorFromHSV(hue, saturation, .6);
            GlassColorLight2 = Utility.ColorFromHSV(hue, saturation, .9);

            ContextMenuTextColor = Utility.ColorFromHSV(hue, saturation, .4);
            ContextMenuBackColor = Utility.Mix(Utility.ColorFromHSV(hue, saturation, .95), Colors.White, 0.06f);

            ListItemColor = Colors.White;
            AlternativeListItemColor = Utility.Mix(Utility.ColorFromHSV(hue, saturation, .95), Colors.White, 0.085f);

            // Selection and hover share one base color with saturation fixed at .95 and differ
            // only in the second argument, 128 against 48; the inactive pair below repeats this
            // pattern with 64 and 24.
            ListItemSelectionColor = Utility.Transparency(
                Utility.ColorFromHSV(hue, .95, .7), 128);
            ListItemHoverColor = Utility.Transparency(
                Utility.ColorFromHSV(hue, .95, .7), 48);

            ListItemInactiveSelectionColor = Utility.Transparency(
                 Utility.ColorFromHSV(hue, .5, .5), 64);
            ListItemInactiveHoverColor = Utility.Transparency(
                Utility.ColorFromHSV(hue, .5, .5), 24);
        }

        public static Brush GetBrush(Color color)
        {
            var brush = new SolidColorBrush(color);
            // Freezing makes the brush immutable, which WPF requires before a brush can be used
            // from a thread other than the one that created it.
            brush.Freeze();
            return brush;
        }
    }
}
