/*
 * Renders a button styled like a window caption button and carries out its window command. Refresh
 * shows one of three colored backgrounds chosen by Command. Only while the pointer is over the
 * control, or ForceMouseOver is set, it paints a glyph into a GDI+ bitmap sized by the display
 * scale and converts it into the WPF image. Mouse enter and leave both call Refresh. A left
 * mouse-up sends maximize or restore, minimize, or close to Window.Handle through PlatformApi, so
 * Window must be set before the button is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Drawing;
using Drawing = System.Drawing;
using Media = System.Windows.Media;

namespace Installer.DORLADOR {
	/// <summary>
	/// A button that looks like the buttons in the caption of a window.
	/// </summary>
	public partial class WinCmdBtn : UserControl {
		/// <summary>
		/// The type of caption button.
		/// </summary>
		public enum CommandType { Close, Minimize, Maximize }

		/// <summary>
		/// The type of button.
		/// </summary>
		public CommandType Command { get; set; }

		/// <summary>
		/// The associated window.
		/// </summary>
		public GlassWindow Window { get; set; }
		/// <summary>
		/// When true, Refresh draws the glyph even if the pointer is not over the control.
		/// </summary>
		bool ForceMouseOver { get; set; }

		public WinCmdBtn() {
			InitializeComponent();
		}

		/// <summary>
		/// Refreshes the image.
		/// </summary>
		public void Refresh() {
			// A Command value outside the three named ones leaves the backgrounds and image
			// untouched.
			if(Command == CommandType.Maximize
				|| Command == CommandType.Minimize
				|| Command == CommandType.Close) {
				switch(Command) {
					case CommandType.Minimize:
						bgYellow.Visibility = Visibility.Visible;
						bgBlue.Visibility = bgRed.Visibility = Visibility.Hidden;
						break;
					case CommandType.Maximize:
						bgBlue.Visibility = Visibility.Visible;
						bgYellow.Visibility = bgRed.Visibility = Visibility.Hidden;
						break;
					case CommandType.Close:
						bgRed.Visibility = Visibility.Visible;
						bgBlue.Visibility = bgYellow.Visibility = Visibility.Hidden;
						break;
				}

				if(!IsMouseOver && !ForceMouseOver) {
					imgImage.Source = null;
					return;
				}

				int dpi = PlatformApi.Dpi;
				double scale = PlatformApi.DisplayScale;
				// avoids flickering
				int width = (int)(ActualWidth * scale);
				int height = (int)(ActualHeight * scale);
				// cannot create an empty bitmap
				if(width <= 0 || height <= 0)
					return;

				// The close glyph is drawn in pure white and the others in WhiteSmoke.
				var col = Command == CommandType.Close ? Color.White : Color.WhiteSmoke;
				// image
				using(Bitmap bmp = new Bitmap(width, height)) {
					bmp.SetResolution(dpi, dpi);

					using(var g = Graphics.FromImage(bmp)) {
						g.Clear(Color.Transparent);
						g.SmoothingMode = Drawing.Drawing2D.SmoothingMode.AntiAlias;

						if(IsMouseOver || ForceMouseOver) {
							int borderPadding = (int)(5 * scale);
							int cmdLinePad = (int)(6 * scale);
							int linePadding = (int)(11 * scale);
							using(var pen = new Pen(col, 2.0f)) {
								switch(Command) {
									case CommandType.Minimize: {
										// For example, at scale 1 with height 20, the thickness is
										// 3 and the bar's top sits at 20 - 3 - 5 = 12, just above
										// the bottom padding.
										int lineThickness = height / 5 - 1;
										g.DrawRectangle(pen, borderPadding, height - lineThickness - borderPadding, width - linePadding, lineThickness);
									}
									break;
									case CommandType.Maximize:
										// At scale 1 with width 30, the square starts at x 5 and
										// is 19 wide, so its right edge is at 24, which is width -
										// 6.
										g.DrawRectangle(pen, borderPadding, borderPadding, width - linePadding, height - linePadding);
										break;
									case CommandType.Close:
										// The two diagonals run corner to corner inside the same 5
										// and 6 pixel insets, forming an X.
										g.DrawLine(pen, borderPadding, borderPadding, width - cmdLinePad, height - cmdLinePad);
										g.DrawLine(pen, borderPadding, height - cmdLinePad, width - cmdLinePad, borderPadding);
										break;
								}
							}
						}

					}

					// The conversion has to happen inside the using block, before the bitmap is
					// disposed.
					imgImage.Source = bmp.GetWpfBitmap(false, true);
				}
			}
		}
		protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e) {
			// Marking mouse-down handled keeps it from bubbling up to ancestor elements.
			e.Handled = true;
			base.OnMouseDown(e);
		}
		protected override void OnMouseUp(MouseButtonEventArgs e) {
			if(e.ChangedButton == MouseButton.Left) {
				switch(Command) {
					case CommandType.Maximize:
						// Any state other than Normal, including Minimized, leads to a restore.
						if(Window.WindowState == WindowState.Normal)
							PlatformApi.MaximizeWindow(Window.Handle);
						else
							PlatformApi.RestoreWindow(Window.Handle);

						e.Handled = true;
						break;
					case CommandType.Minimize:
						PlatformApi.MinimizeWindow(Window.Handle);
						e.Handled = true;
						break;
					case CommandType.Close:
						PlatformApi.CloseWindow(Window.Handle);
						e.Handled = true;
						break;
					default:
						base.OnMouseUp(e);
						break;
				}
			} else
				base.OnMouseUp(e);
		}
		/// <summary>
		/// Refreshing on both enter and leave draws the glyph on hover and clears it afterward.
		/// </summary>
		protected override void OnMouseEnter(MouseEventArgs e) {
			Refresh();
			base.OnMouseEnter(e);
		}
		protected override void OnMouseLeave(MouseEventArgs e) {
			Refresh();
			base.OnMouseLeave(e);
		}
	}
}
