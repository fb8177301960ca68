/*
 * Builds a borderless WPF window that draws its own frame: a title strip with an icon, a label and
 * command buttons, transparent edge and corner strips that start native resizing, and a tinted
 * rectangle behind everything. The constructor assembles the visual tree and places it in the base
 * Window content, and callers reach the inner ContentControl through the hiding Content property.
 * On load the window captures its native handle, re-wraps any content that was placed directly on
 * the base Window, applies the glass colours and hooks the window procedure. It then re-applies
 * the colours on display and session changes until it closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Interop;
using Microsoft.Win32;

namespace Installer.DORLADOR
{
	public class GlassWindow : Window
	{
		/// <summary>
		/// Tinted fill that sits behind the frame and content. It stays hidden until ApplyAeroGlass
		/// finds composition on, and WndProc lowers its opacity while the window is inactive.
		/// </summary>
		Rectangle rcBackground;
		/// <summary>
		/// Holds the caller's content and fills whatever space the surrounding DockPanel leaves
		/// after the frame strips.
		/// </summary>
		ContentControl overriddenContent;
		Grid contentGrid;
		/// <summary>
		/// szLeft and szRight each hold two corner pieces and a middle piece, szT lies inside the
		/// title strip, and szB is the bottom edge. A left press on any piece with a sizing cursor
		/// starts native resizing.
		/// </summary>
		DockPanel windowContent, szTitle, szT, szLeft, szLT, szLB, szL, szRight, szRT, szRB, szR, szB;
		Image imgIcon;
		WpfLabel lblTitle;
		WinCmdBtn btnMaximize, btnMinimize, btnClose;

		/// <summary>
		/// 获取窗口句柄。
		/// </summary>
		public IntPtr Handle { get; private set; }

		/// <summary>
		/// 获取窗口内容区域的控件。
		/// </summary>
#pragma warning disable CS0114 // 成员隐藏继承的成员；缺少关键字 override
		public object Content
#pragma warning restore CS0114 // 成员隐藏继承的成员；缺少关键字 override
		{
			get { return overriddenContent.Content; }
			set
			{
				overriddenContent.Content = value;
			}
		}

		/// <summary>
		/// 获取或设置一个值，表示是否允许调整窗口大小。
		/// </summary>
		public bool AllowResize
		{
			// Only szB is checked. The setter changes all four edge strips together, so szB stands
			// for all of them.
			get { return szB.Visibility == Visibility.Visible; }
			set
			{
				// Hidden keeps the strips' layout space, so turning resizing off does not shift
				// the content.
				var visibility = value ? Visibility.Visible : Visibility.Hidden;

				szB.Visibility =
				szT.Visibility =
				szLeft.Visibility =
				szRight.Visibility = visibility;

				// Turning resizing off also hides the maximize and minimize buttons, and turning
				// it on shows both, overwriting any earlier AllowMaximize or AllowMinimize values.
				AllowMaximize =
				AllowMinimize = value;
			}
		}
		/// <summary>
		/// 获取或设置一个值，表示是否允许最大化窗口。
		/// </summary>
		public bool AllowMaximize
		{
			get { return btnMaximize.Visibility == Visibility.Visible; }
			set { btnMaximize.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
		}
		/// <summary>
		/// 获取或设置一个值，表示是否允许最小化窗口。
		/// </summary>
		public bool AllowMinimize
		{
			get { return btnMinimize.Visibility == Visibility.Visible; }
			set { btnMinimize.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
		}
		/// <summary>
		/// 获取或设置一个值，表示是否显式窗口标题。
		/// </summary>
		public bool ShowTitle
		{
			get { return szTitle.Visibility == Visibility.Visible; }
			set
			{
				szTitle.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
				// With the title strip collapsed, a top margin of 6 keeps the content off the top
				// edge, matching the edge strip thickness.
				overriddenContent.Margin = value ? new Thickness() : new Thickness(0, 6, 0, 0);
			}
		}
		/// <summary>
		/// 获取或设置窗口左上侧显示的图标。
		/// </summary>
		public ImageSource AppIcon
		{
			get { return imgIcon.Source; }
			set { imgIcon.Source = value; }
		}

		public GlassWindow()
		{
			// These attached properties inherit, so every element in the window uses
			// display-metric text formatting and ClearType rendering.
			TextOptions.SetTextFormattingMode(this, TextFormattingMode.Display);
			TextOptions.SetTextRenderingMode(this, TextRenderingMode.ClearType);

			// Removes system chrome and the system resize border; the strips, buttons and drag
			// handling built below take their place.
			WindowStyle = WindowStyle.None;
			ResizeMode = ResizeMode.NoResize;

			// A layered, transparent window is used only when real DWM blur is not. WPF accepts
			// this setting only before the window is shown, which is why it is made in the
			// constructor.
			AllowsTransparency = !PlatformApi.TrueGlass;
			Background = Brushes.Transparent;

			BorderBrush = AppColors.ContextMenuTextBrush;
			BorderThickness = new Thickness(1);

			Loaded += OnLoaded;

			overriddenContent = new ContentControl();

			rcBackground = new Rectangle { StrokeThickness = 0, Fill = Brushes.Transparent, Visibility = Visibility.Hidden };

			// The width of szLeft (6) is reused as the thickness of every edge and corner strip,
			// so changing this one value resizes all of them.
			szLeft = new DockPanel { Width = 6, Background = Brushes.Transparent };
			DockPanel.SetDock(szLeft, Dock.Left);
			szLT = new DockPanel { Height = szLeft.Width, Background = Brushes.Transparent, Cursor = Cursors.SizeNWSE };
			DockPanel.SetDock(szLT, Dock.Top);
			szLB = new DockPanel { Height = szLeft.Width, Background = Brushes.Transparent, Cursor = Cursors.SizeNESW };
			DockPanel.SetDock(szLB, Dock.Bottom);
			szL = new DockPanel { Background = Brushes.Transparent, Cursor = Cursors.SizeWE };
			szLeft.Children.Add(szLT);
			szLeft.Children.Add(szLB);
			szLeft.Children.Add(szL);

			szRight = new DockPanel { Width = szLeft.Width, Background = Brushes.Transparent };
			DockPanel.SetDock(szRight, Dock.Right);
			szRT = new DockPanel { Height = szLeft.Width, Background = Brushes.Transparent, Cursor = Cursors.SizeNESW };
			DockPanel.SetDock(szRT, Dock.Top);
			szRB = new DockPanel { Height = szLeft.Width, Background = Brushes.Transparent, Cursor = Cursors.SizeNWSE };
			DockPanel.SetDock(szRB, Dock.Bottom);
			szR = new DockPanel { Background = Brushes.Transparent, Cursor = Cursors.SizeWE };
			szRight.Children.Add(szRT);
			szRight.Children.Add(szRB);
			szRight.Children.Add(szR);

			btnMaximize = new WinCmdBtn { Command = WinCmdBtn.CommandType.Maximize, Window = this };
			btnMinimize = new WinCmdBtn { Command = WinCmdBtn.CommandType.Minimize, Window = this };
			btnClose = new WinCmdBtn { Command = WinCmdBtn.CommandType.Close, Window = this };
			szT = new DockPanel { Height = szLeft.Width, Background = Brushes.Transparent, Cursor = Cursors.SizeNS };
			DockPanel.SetDock(szT, Dock.Top);
			// The title strip is 23 units high, with a bottom gap equal to the edge thickness.
			szTitle = new DockPanel { Height = 23, Margin = new Thickness(0, 0, 0, szLeft.Width) };
			DockPanel.SetDock(szTitle, Dock.Top);
			DockPanel.SetDock(btnMaximize, Dock.Right);
			DockPanel.SetDock(btnMinimize, Dock.Right);
			DockPanel.SetDock(btnClose, Dock.Right);
			
			imgIcon = new Image { Stretch = Stretch.Uniform, Margin = new Thickness(0, 0, 4, 0), Source = MainWindow.SharedIcon };
			DockPanel.SetDock(imgIcon, Dock.Left);
			lblTitle = new WpfLabel { HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch };

			// Double-clicking the title with the left button toggles between maximized and normal
			// through ShowWindow on the native handle.
			lblTitle.MouseDoubleClick += (s, e) =>
			{
				if (e.ChangedButton == MouseButton.Left)
				{
					if (WindowState == WindowState.Normal) PlatformApi.MaximizeWindow(Handle);
					else PlatformApi.RestoreWindow(Handle);
				}
			};

			// DockPanel docks children in the order they are added. The three right-docked buttons
			// therefore put close at the far right, then minimize, then maximize; szT docks above
			// the icon and label, left of the buttons; and lblTitle, added last, fills the rest.
			szTitle.Children.Add(btnClose);
			szTitle.Children.Add(btnMinimize);
			szTitle.Children.Add(btnMaximize);
			szTitle.Children.Add(szT);
			szTitle.Children.Add(imgIcon);
			szTitle.Children.Add(lblTitle);

			szB = new DockPanel { Height = szLeft.Width, Background = Brushes.Transparent, Cursor = Cursors.SizeNS };
			DockPanel.SetDock(szB, Dock.Bottom);
			
			// 0x0112 is WM_SYSCOMMAND and 0xF000 is SC_SIZE; the low digit picks the edge: 1 left,
			// 2 right, 3 top, 4 top-left, 5 top-right, 6 bottom, 7 bottom-left, 8 bottom-right.
			// Handle stays zero until OnLoaded runs.
			szL.MouseLeftButtonDown += (a, e) => PlatformApi.SendMessage(Handle, 0x0112, (IntPtr)(0xF001), IntPtr.Zero);
			szLT.MouseLeftButtonDown += (a, e) => PlatformApi.SendMessage(Handle, 0x0112, (IntPtr)(0xF004), IntPtr.Zero);
			szLB.MouseLeftButtonDown += (a, e) => PlatformApi.SendMessage(Handle, 0x0112, (IntPtr)(0xF007), IntPtr.Zero);
			szR.MouseLeftButtonDown += (a, e) => PlatformApi.SendMessage(Handle, 0x0112, (IntPtr)(0xF002), IntPtr.Zero);
			szRT.MouseLeftButtonDown += (a, e) => PlatformApi.SendMessage(Handle, 0x0112, (IntPtr)(0xF005), IntPtr.Zero);
			szRB.MouseLeftButtonDown += (a, e) => PlatformApi.SendMessage(Handle, 0x0112, (IntPtr)(0xF008), IntPtr.Zero);
			szT.MouseLeftButtonDown += (a, e) => PlatformApi.SendMessage(Handle, 0x0112, (IntPtr)(0xF003), IntPtr.Zero);
			szB.MouseLeftButtonDown += (a, e) => PlatformApi.SendMessage(Handle, 0x0112, (IntPtr)(0xF006), IntPtr.Zero);

			// Order matters here: the left and right edges span the full height, the title and
			// bottom strips sit between them, and overriddenContent, added last, fills the centre.
			windowContent = new DockPanel();
			windowContent.Children.Add(szLeft);
			windowContent.Children.Add(szRight);
			windowContent.Children.Add(szTitle);
			windowContent.Children.Add(szB);
			windowContent.Children.Add(overriddenContent);

			contentGrid = new Grid();
			// Added first so that it renders beneath the frame and content.
			contentGrid.Children.Add(rcBackground);
			contentGrid.Children.Add(windowContent);

			// Force setting the inherited content.
			base.Content = contentGrid;
		}

		/// <summary>
		/// 设置窗口标题。
		/// </summary>
		/// <param name="title">标题文本。</param>
		public void SetTitle(string title) => Title = lblTitle.Text = title;

		/// <summary>
		/// Runs on load and again on display settings changes and session switches. It recolours
		/// the background fill, the border and the buttons from the current composition state.
		/// </summary>
		protected void ApplyAeroGlass()
		{
			if (PlatformApi.TrueGlass) PlatformApi.ActivateBlurBehind(this);
			if (PlatformApi.UnderAero)
			{
				// The mix weight is 1 minus three quarters of the glass colour's saturation. For
				// example, saturation 0 gives weight 1, and saturation 1 gives 0.25.
				var backColor = Utility.Mix(AppColors.GlassColorLight2, AppColors.ContextMenuBackColor, 1 - Utility.ToGdi(AppColors.GlassColorLight2).GetSaturation() * 0.75F);
				// The fill alpha is 144 over real DWM blur and 242 over a layered window.
				rcBackground.Fill = Utility.Brush(Utility.Transparency(backColor, PlatformApi.TrueGlass ? (byte)144 : (byte)242));
				rcBackground.Visibility = Visibility.Visible;
			}
			else rcBackground.Visibility = Visibility.Hidden;

			BorderBrush = Utility.Brush(Utility.Transparency(AppColors.ContextMenuTextColor, IsActive ? (byte)192 : (byte)128));
			
			btnMaximize.Refresh();
			btnMinimize.Refresh();
			btnClose.Refresh();
		}

		/// <summary>
		/// The native handle exists only once the window has loaded, so the resize strips and the
		/// title double-click rely on this assignment.
		/// </summary>
		void OnLoaded(object sender, RoutedEventArgs e)
		{
			Handle = new WindowInteropHelper(this).Handle;
			lblTitle.Text = Title;

			// Content hides Window.Content rather than overriding it, so XAML or code that sets
			// content through a Window reference writes base.Content and displaces the frame. In
			// that case the displaced object is moved into overriddenContent and the frame is
			// restored.
			if(base.Content != contentGrid)
			{
				var origC = base.Content;
				base.Content = contentGrid;
				Content = origC;
			}
			
			ApplyAeroGlass();
			HwndSource.FromHwnd(Handle).AddHook(WndProc);
			
			// SystemEvents are static and keep their handlers, so these subscriptions are removed
			// in OnClosing.
			SystemEvents.SessionSwitch += OnSessionSwitch;
			SystemEvents.DisplaySettingsChanged += OnDisplaySettingsChanged;
		}
		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			// DragMove throws unless the left button is down, so the button state is checked again
			// before dragging.
			if (Mouse.LeftButton == MouseButtonState.Pressed)
			{
				e.Handled = true;
				base.OnMouseLeftButtonDown(e);
				DragMove();
			}
		}
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			SystemEvents.SessionSwitch -= OnSessionSwitch;
			SystemEvents.DisplaySettingsChanged -= OnDisplaySettingsChanged;
			base.OnClosing(e);
		}
		protected virtual IntPtr WndProc(IntPtr window, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			// WM_ACTIVATE comes on every activation change. The low word of wParam is zero
			// (WA_INACTIVE) when the window becomes inactive.
			const int WM_ACTIVATE = 6;

			// handled is never set and zero is returned, so every message, including this one,
			// still reaches default processing.
			switch (msg)
			{
				// A nonzero low word (1 or 2) means the window is becoming active. This guarded
				// case must stay above the unguarded one, which catches the remaining inactive
				// case.
				case WM_ACTIVATE when ((long)wParam & 0xFFFF) != 0:
					rcBackground.Opacity = 1;
					BorderBrush = Utility.Brush(Utility.Transparency(AppColors.ContextMenuTextColor, 192));
				break;
				case WM_ACTIVATE:
					// Inactive windows dim the background, to 0.35 over real blur and 0.65
					// otherwise, and the border alpha drops from 192 to 128.
					rcBackground.Opacity = PlatformApi.TrueGlass ? 0.35 : 0.65;
					BorderBrush = Utility.Brush(Utility.Transparency(AppColors.ContextMenuTextColor, 128));
				break;
			}
			return IntPtr.Zero;
		}

		private void OnDisplaySettingsChanged(object sender, EventArgs e) => ApplyAeroGlass();
		private void OnSessionSwitch(object sender, SessionSwitchEventArgs e) => ApplyAeroGlass();
	}
}
