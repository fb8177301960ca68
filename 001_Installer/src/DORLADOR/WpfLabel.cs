/*
 * Builds a WPF label entirely in code: a TextBlock drawn over a blurred, translucent white rounded
 * rectangle, both stacked in one left-aligned grid so the glow takes the size of the text. The
 * Text setter keeps the stored string and the TextBlock in step and hides the glow when there is
 * no visible text. The font and layout properties pass straight through to the TextBlock.
 */
namespace Installer.DORLADOR
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public sealed class WpfLabel : UserControl
    {
        private TextBlock lblInfo;
        private System.Windows.Shapes.Rectangle border;
        private string text;

        public string Text
        {
            get { return this.text; }
            set
            {
                // The field and the TextBlock receive the same value, so the getter returns
                // exactly what was last assigned.
                this.text = this.lblInfo.Text = value;
                // Null, empty or whitespace-only text collapses the glow, so a blank label draws
                // nothing. For example, "  " collapses it and "Ready" shows it.
                this.border.Visibility = string.IsNullOrWhiteSpace(value)
                    ? Visibility.Collapsed
                    : Visibility.Visible;
            }
        }
        public double TextSize
        {
            get { return this.lblInfo.FontSize; }
            set { this.lblInfo.FontSize = value; }
        }
        public FontFamily TextFont
        {
            get { return this.lblInfo.FontFamily; }
            set { this.lblInfo.FontFamily = value; }
        }
        public FontWeight TextWeight
        {
            get { return this.lblInfo.FontWeight; }
            set { this.lblInfo.FontWeight = value; }
        }
        public FontStyle TextStyle
        {
            get { return this.lblInfo.FontStyle; }
            set { this.lblInfo.FontStyle = value; }
        }
        public TextWrapping TextWrapping
        {
            get { return this.lblInfo.TextWrapping; }
            set { this.lblInfo.TextWrapping = value; }
        }
        public TextAlignment TextAlignment
        {
            get { return this.lblInfo.TextAlignment; }
            set { this.lblInfo.TextAlignment = value; }
        }
        public string ToolTipText { get; set; }
        public ImageSource ToolTipImage { get; set; }
        public double ProgressMin { get; set; }
        public double ProgressMax { get; set; }
        public double? ProgressValue { get; set; }

        public WpfLabel()
        {
            this.Background = System.Windows.Media.Brushes.Transparent;
            this.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;

            // The 2-unit side margins pad the text so the glow reaches slightly past the glyphs.
            this.lblInfo = new TextBlock()
            {
                Margin = new Thickness(2, 0, 2, 0),
                VerticalAlignment = VerticalAlignment.Center
            };

            // Alpha 0x44 over white gives a faint light patch, and the 16-unit blur softens its
            // edges into a glow.
            this.border = new System.Windows.Shapes.Rectangle()
            {
                Fill = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0x44, 0xff, 0xff, 0xff)),
                RadiusX = 3,
                RadiusY = 3,
                Effect = new System.Windows.Media.Effects.BlurEffect() { Radius = 16 }
            };

            var mainGrid = new Grid() { HorizontalAlignment = System.Windows.HorizontalAlignment.Left };
            // The rectangle is added before the TextBlock so it renders behind it. Sharing one
            // cell, it stretches to the grid, which is sized by the text.
            mainGrid.Children.Add(this.border);
            mainGrid.Children.Add(this.lblInfo);

            // The inner grid stays left-aligned inside this wrapper, so the glow stays as wide as
            // the text instead of filling the control.
            var grd = new Grid();
            grd.Children.Add(mainGrid);
            this.Content = grd;
        }
    }
}
