/*
 * Shows a modal message dialog built entirely in code on a GlassWindow: an optional icon, the
 * message text, and a bottom bar of one to three buttons chosen by the Buttons value. Show creates
 * the window, runs ShowDialog and turns the window's Tag into a Results value. Each button carries
 * its Results value in its own Tag. A click, Enter or Escape copies one of those tags into the
 * window's Tag and closes the window, so that Tag is the only state passed back to Show. Closing
 * the window any other way leaves the Tag null and yields Undetermined.
 */
namespace Installer
{
    using Installer.DORLADOR;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using WF = System.Windows.Forms;


    public class MsgBox : GlassWindow
    {
        #region Constants and Types
        /// <summary>
        /// Each value selects which of btnYes, btnNo and btnAbort the constructor creates and which
        /// captions they get.
        /// </summary>
        public enum Buttons : byte
        {
            OK,
            OkCancel,
            YesNo,
            RetryIgnoreAbort
        }

        /// <summary>
        /// There is no result per caption: OK and Retry report Yes, Cancel and Ignore report No,
        /// and Undetermined means the dialog closed without a choice.
        /// </summary>
        public enum Results : byte
        {
            Undetermined,
            Yes,
            No,
            Abort
        }

        public enum Icons : byte
        {
            None,
            Info,
            Ask,
            Warn,
            Error
        }

        public const int ButtonMinWidth = 74;
        public const int ButtonMinHeight = 32;

        #endregion Constants and Types

        #region Static Fields
        public static readonly ImageSource IconInfo = Utility.GetImage("MBInformation", "png");
        public static readonly ImageSource IconAsk = Utility.GetImage("MBQuestion", "png");
        public static readonly ImageSource IconWarn = Utility.GetImage("MBWarning", "png");
        public static readonly ImageSource IconError = Utility.GetImage("MBError", "png");

        public static readonly Color ColorYesButton = Colors.DodgerBlue;
        public static readonly Color ColorNoButton = Colors.Orange;
        public static readonly Color ColorAbortButton = Colors.OrangeRed;
        #endregion Static Fields

        #region Static Constructor
        static MsgBox()
        {
            // Sets the alpha of all three button colors to 192, leaving them partly transparent;
            // readonly static fields can only be changed here, in the static constructor.
            ColorYesButton.A = ColorNoButton.A = ColorAbortButton.A = 192;
        }

        #endregion Static Constructor

        #region Static Methods

        /// <summary>
        /// Returns Undetermined when ShowDialog gives no value or no choice was recorded, for
        /// example when the window is closed from its title bar; otherwise returns the Results
        /// value a button or key stored in Tag.
        /// </summary>
        public static Results Show(string text, string caption = "::msg", Icons icons = Icons.None, Buttons buttons = Buttons.OK, System.Windows.Window owner = null)
        {
            var win = new MsgBox(text, caption, icons, buttons, owner);
            if (!win.ShowDialog().HasValue || win.Tag == null)
                return Results.Undetermined;
            return (Results)win.Tag;
        }

        #endregion Static Methods

        #region Instance Methods

        #region Constructor
        private MsgBox(string text, string caption = "::msg", Icons icons = Icons.None, Buttons buttons = Buttons.OK, System.Windows.Window owner = null)
        {
            #region Setup the Window
            TextOptions.SetTextFormattingMode(this, TextFormattingMode.Display);
            TextOptions.SetTextRenderingMode(this, TextRenderingMode.ClearType);
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.HighQuality);
            System.Drawing.Rectangle borders = WF.Screen.PrimaryScreen.WorkingArea;
            // Caps the size at 80% of the primary screen's working area, so a 1920×1040 working
            // area allows at most 1536×832. SizeToContent, set at the end, grows the window
            // between these bounds and the 320×140 minimum.
            MaxWidth = (int)(borders.Width * 0.8);
            MaxHeight = (int)(borders.Height * 0.8);
            Width = MinWidth = 320;
            Height = MinHeight = 140;
            WindowStartupLocation = owner == null ?
                        System.Windows.WindowStartupLocation.CenterScreen :
                        System.Windows.WindowStartupLocation.CenterOwner;
            AllowResize = false;
            ShowInTaskbar = false;
            FontSize = 13;
            if (owner != null)
                Owner = owner;
            #endregion Setup the Window

            var dock = new DockPanel();

            #region The button bar
            var barButtons = new Grid();
            // The bar is added to the dock first and docked at the bottom, so the text or icon
            // panel added last fills the remaining space.
            barButtons.Background = DORLADOR.PlatformApi.UnderAero ?
                Brushes.Transparent : Brushes.WhiteSmoke;
            DockPanel.SetDock(barButtons, Dock.Bottom);
            barButtons.MouseLeftButtonDown += (a, e) =>
            {
                // DragMove needs the left button still down, so the handler checks it before
                // calling.
                if (Mouse.PrimaryDevice.LeftButton == MouseButtonState.Pressed)
                    DragMove();
            };
            dock.Children.Add(barButtons);
            var buttonPanel = new StackPanel();
            buttonPanel.Orientation = Orientation.Horizontal;
            buttonPanel.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            barButtons.Children.Add(buttonPanel);
            // Without Aero the bar has an opaque background, and a one-pixel dark line across its
            // top separates it from the message.
            if (!DORLADOR.PlatformApi.UnderAero)
                barButtons.Children.Add(new Rectangle()
                {
                    Fill = Brushes.DarkGray,
                    Height = 1,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top
                });
            #endregion The button bar

            #region Create the Buttons
            // Each box has its own buttons; those this layout does not use stay null, which is how
            // Escape picks its choice.
            btnYes = btnNo = btnAbort = null;
            // Buttons are added to the panel in the order they are created, so btnYes is leftmost
            // in every layout and btnAbort, when present, is rightmost.
            switch (buttons)
            {
                case Buttons.OK:
                    btnYes = CreateButton();
                    btnYes.Caption = Installer.Properties.Resources.strOK;
                    btnYes.Tag = Results.Yes;
                    btnYes.BaseColor = ColorYesButton;
                    buttonPanel.Children.Add(btnYes);
                    break;
                case Buttons.OkCancel:
                case Buttons.YesNo:
                    btnYes = CreateButton();
                    btnYes.Caption = buttons == Buttons.OkCancel ?
                                     Installer.Properties.Resources.strOK : Installer.Properties.Resources.strYes;
                    btnYes.Tag = Results.Yes;
                    btnYes.BaseColor = ColorYesButton;
                    buttonPanel.Children.Add(btnYes);
                    btnNo = CreateButton();
                    btnNo.Caption = buttons == Buttons.OkCancel ?
                                    Installer.Properties.Resources.strCancel : Installer.Properties.Resources.strNo;
                    btnNo.Tag = Results.No;
                    btnNo.BaseColor = ColorNoButton;
                    buttonPanel.Children.Add(btnNo);
                    break;
                case Buttons.RetryIgnoreAbort:
                    btnYes = CreateButton();
                    btnYes.Caption = Installer.Properties.Resources.strRetry;
                    btnYes.Tag = Results.Yes;
                    btnYes.BaseColor = ColorYesButton;
                    buttonPanel.Children.Add(btnYes);
                    btnNo = CreateButton();
                    btnNo.Caption = Installer.Properties.Resources.strIgnore;
                    btnNo.Tag = Results.No;
                    btnNo.BaseColor = ColorNoButton;
                    buttonPanel.Children.Add(btnNo);
                    btnAbort = CreateButton();
                    btnAbort.Caption = Installer.Properties.Resources.strAbort;
                    btnAbort.Tag = Results.Abort;
                    btnAbort.BaseColor = ColorAbortButton;
                    buttonPanel.Children.Add(btnAbort);
                    break;
            }
            #endregion Create the Buttons

            #region Arrange the Text and Icons
            var textPanel = new TextBlock();
            textPanel.Margin = new Thickness(6);
            textPanel.VerticalAlignment = VerticalAlignment.Center;
            textPanel.Text = text;

            #region no icons
            if (icons == Icons.None)
            {
                dock.Children.Add(textPanel);
            }

            #endregion no icons

            #region with icons
            else
            {
                var panel = new DockPanel();
                // Translucent white, alpha 192, behind the icon and text.
                panel.Background = new SolidColorBrush(Color.FromArgb(192, 255, 255, 255));
                var icon = new Image();
                icon.Width = icon.Height = 64;
                icon.Margin = new Thickness(6, 6, 0, 6);
                icon.Stretch = Stretch.Uniform;
                // DownOnly lets a larger image shrink into the 64-pixel box but never enlarges a
                // smaller one.
                icon.StretchDirection = StretchDirection.DownOnly;
                icon.VerticalAlignment = VerticalAlignment.Top;
                icon.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                DockPanel.SetDock(icon, Dock.Left);
                // Icons.None is handled above, so any value other than Warn, Ask or Info shows the
                // error image.
                icon.Source =
                    icons == Icons.Warn ? IconWarn :
                    icons == Icons.Ask ? IconAsk :
                    icons == Icons.Info ? IconInfo :
                    IconError;
                panel.Children.Add(icon);
                panel.Children.Add(textPanel);
                if (DORLADOR.PlatformApi.UnderAero)
                {
                    // The one-pixel margin lets the outline rectangle behind the panel show as a
                    // thin border in the lighter glass color.
                    panel.Margin = new Thickness(1);
                    var r = new Grid();
                    var rect = new Rectangle();
                    rect.Stroke = AppColors.GlassColorLight2Brush;
                    r.Children.Add(rect);
                    r.Children.Add(panel);
                    dock.Children.Add(r);
                }
                else
                    dock.Children.Add(panel);
            }

            #endregion with icons
            #endregion Arrange the Text and Icons

            Content = dock;

            // "::msg" is the default that selects the localized strMessage caption; any other
            // caption is used as given.
            if (caption == "::msg") caption = Installer.Properties.Resources.strMessage;
            Title = caption;

            SizeToContent = System.Windows.SizeToContent.WidthAndHeight;

            // Every layout creates btnYes, so after the first render the pointer is sent to that
            // button through Utility.MoveMouseCursorToControl.
            ContentRendered += (a, e) => { Utility.MoveMouseCursorToControl(btnYes); };

        }

        #endregion Constructor

        #region CreateButton
        private WpfButton CreateButton()
        {
            // The minimum size keeps buttons with short captions uniform; the left and top margin
            // of 6 spaces the buttons from each other and from the bar's top edge.
            WpfButton result = new WpfButton()
            {
                MinWidth = ButtonMinWidth,
                MinHeight = ButtonMinHeight,
                Margin = new Thickness(6, 6, 0, 0)
            };
            result.MouseLeftButtonUp += (s, e) =>
            {
                // Copies the clicked button's Results value into the window's Tag, where Show
                // reads it after ShowDialog returns.
                Tag = ((FrameworkElement)s).Tag;
                Close();
            };
            return result;
        }
        #endregion CreateButton

        #region Overrides
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Enter always takes btnYes's result. Escape takes the last button of the layout:
            // Abort, else No, else Yes for an OK-only box. Marking the key handled stops further
            // processing, and all other keys go to the base class.
            switch (e.Key)
            {
                case Key.Return:
                    Tag = btnYes.Tag;
                    e.Handled = true;
                    Close();
                    break;
                case Key.Escape:
                    Tag = (btnAbort != null) ? btnAbort.Tag :
                          (btnNo != null) ? btnNo.Tag : btnYes.Tag;
                    e.Handled = true;
                    Close();
                    break;
                default:
                    base.OnKeyDown(e);
                    break;
            }
        }

        #endregion Overrides

        #endregion Instance Methods

        #region Instance fields
        /// <summary>
        /// Buttons the layout does not create stay null; OnKeyDown tests btnAbort and btnNo against
        /// null to pick the Escape result.
        /// </summary>
        public WpfButton btnYes, btnNo, btnAbort;

        #endregion Instance fields
    }
}
