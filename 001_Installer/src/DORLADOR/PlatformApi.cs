/*
 * Wraps Win32, DWM and shell calls for the installer's window code: detecting the Windows version
 * and desktop composition, enabling blur behind a window, showing, closing and messaging windows,
 * finding file associations and icons, and reading the screen DPI. TrueGlass and UnderAero are
 * computed once, when the class is first used, while IsGlassSupported queries DWM on every call.
 * GetIcon asks the shell image factory for a DPI-scaled icon and falls back to the 32×32 icon on
 * any exception.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

namespace Installer.DORLADOR
{
	public static class PlatformApi
    {
		/// <summary>
		/// Each value is the major version times 100 plus the minor, the same formula OS uses. For
		/// example, 6.1 gives 601, Windows7. Versions not listed still cast to an unnamed value;
		/// 10.0 gives 1000.
		/// </summary>
		public enum OperationSystem
		{
			Unknown = 000,
			NT31 = 310,
			NT35 = 350,
			NT351 = 351,
			Windows95 = 400,
			Windows98 = 410,
			WindowsME = 490,
			Windows2000 = 500,
			XP = 501,
			Server2003 = 502,
			Vista = 600,
			Windows7 = 601,
			Windows8 = 602,
			Windows8_1 = 603,
			Windows10 = 604
		}

		/// <summary>
		/// 返回一个值，表示当前操作系统的结果。
		/// </summary>
		public static OperationSystem OS { get { return (OperationSystem)(Environment.OSVersion.Version.Major * 100 + Environment.OSVersion.Version.Minor); } }
		/// <summary>
		/// 判断当前的操作系统是否支持真·Aero玻璃特效。
		/// </summary>
		public readonly static bool TrueGlass = OS == OperationSystem.Vista || OS == OperationSystem.Windows7 || Directory.Exists(@"C:\AeroGlass");
		/// <summary>
		/// 判断当前操作系统是否支持Aero玻璃特效。
		/// </summary>
		public readonly static bool UnderAero = IsGlassSupported();

		// WinApis
		#region Platform Invokes

		[DllImport("user32", EntryPoint = "SendMessage")]
		public static extern IntPtr SendMessage(IntPtr window, uint message, IntPtr param1, IntPtr param2);

		/// <summary>
		/// Frees the HBITMAP that the image factory returns in GetIcon.
		/// </summary>
		[DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
		public static extern bool DeleteObject(IntPtr pointer);

		/// <summary>
		/// Writes whether desktop composition is on. Where dwmapi.dll cannot be loaded the call
		/// throws, which IsGlassSupported catches.
		/// </summary>
		[DllImport("dwmapi.dll", EntryPoint = "DwmIsCompositionEnabled")]
		public static extern void DwmIsCompositionEnabled(ref bool pfEnabled);

		[DllImport("dwmapi.dll", EntryPoint = "DwmExtendFrameIntoClientArea")]
		public static extern int DwmExtendFrameIntoClientArea(IntPtr hWnd, ref PlatformApi.Margins pMarInset);

        /// <summary>
        /// Releases the HICON from SHGetFileInfo after GetIcon32 has copied it.
        /// </summary>
        [DllImport("user32", EntryPoint = "DestroyIcon")]
        public static extern bool DestroyIcon(IntPtr handle);

        [DllImport("user32", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow(string cls,string name);

		/// <summary>
		/// cmd is a SW_ value; the wrappers below pass 1 for normal, 2 for minimized and 3 for
		/// maximized.
		/// </summary>
		[DllImport("user32", EntryPoint ="ShowWindow")]
		private static extern bool ShowWindow(IntPtr window, int cmd);

		/// <summary>
		/// Returns a value above 32 on success; anything lower is an error code.
		/// </summary>
		[DllImport("shell32", EntryPoint ="FindExecutable")]
		private static extern int FindExecutable(string file, string folder, StringBuilder result);

		[DllImport("shell32", EntryPoint = "SHGetFileInfo")]
		private static extern IntPtr SHGetFileInfo(string path, int attrs, ref PIFileInfo result, int fileInfo, int flags);

		/// <summary>
		/// PreserveSig false turns a failing HRESULT into an exception, which GetIcon catches. The
		/// interface is requested through the IID passed as referenceID.
		/// </summary>
		[DllImport("shell32", CharSet =CharSet.Unicode, PreserveSig = false)]
		private static extern void SHCreateItemFromParsingName([In][MarshalAs(UnmanagedType.LPWStr)] string pszPath,
			[In] IntPtr bindContextPtr, [In][MarshalAs(UnmanagedType.LPStruct)] Guid referenceID,
			[MarshalAs(UnmanagedType.Interface, IidParameterIndex = 2)] out IShellItemImageFactory shellItem);

		/// <summary>
		/// Returns an HRESULT, with the colour packed as ARGB in an int.
		/// </summary>
		[DllImport("dwmapi", EntryPoint = "DwmGetColorizationColor")]
		private static extern int DwmGetColorizationColor(out int color, out bool blur);

		[DllImport("dwmapi", EntryPoint = "DwmEnableBlurBehindWindow")]
		private static extern void DwmEnableBlurBehindWindow(IntPtr window, ref DwmBlurBehindProps blurBehind);

		[DllImport("gdi32.dll", EntryPoint = "GetDeviceCaps")]
		private static extern int GetDeviceCaps(IntPtr deviceContext, int propID);
		[DllImport("user32", EntryPoint = "GetDC")]
		private static extern IntPtr GetDC(IntPtr window);
		[DllImport("user32", EntryPoint = "ReleaseDC")]
		private static extern int ReleaseDC(IntPtr window, IntPtr deviceContext);
		#endregion
		private enum ShellItemImageFlags : int
		{
			ResizeToFit = 0, BiggerSizeOK = 1, MemoryOnly = 2,
			IconOnly = 4, ThumbnailOnly = 8, InCacheOnly = 16
		}
		/// <summary>
		/// Base icon edge before GetIcon applies DPI scaling.
		/// </summary>
		private static readonly Size iconSize = new Size(48, 48);
		/// <summary>
		/// Same IID as the Guid attribute on IShellItemImageFactory below; the two must match.
		/// </summary>
		private static readonly Guid iShellImageID = new Guid("43826d1e-e718-42ee-bc55-a1e261c37bfe");

		/// <summary>
		/// Mirrors SHFILEINFO: icon handle, icon index and attributes, followed by fixed 256- and
		/// 80-character strings.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct PIFileInfo
		{
			public IntPtr icon;
			public int iconIndex;
			public uint attributes;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
			public string szDisplayName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
			public string szTypeName;
		}
		[ComImport]
		[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		[Guid("bcc18b79-ba16-442f-80c4-8a59c30c463b")]
		private interface IShellItemImageFactory
		{
			/// <summary>
			/// Returns an HBITMAP that the caller must delete.
			/// </summary>
			void GetImage([In][MarshalAs(UnmanagedType.Struct)] Size size, [In] ShellItemImageFlags flags, out IntPtr bitmapPtr);
		}
		/// <summary>
		/// Field order Left, Right, Top, Bottom matches the native layout, while the constructor
		/// takes left, top, right, bottom.
		/// </summary>
		public struct Margins
		{
#pragma warning disable CS0649
			public int Left;
			public int Right;
			public int Top;
			public int Bottom;
#pragma warning restore CS0649
			public Margins(int left, int top, int right, int bottom)
			{
				Left = left; Top = top; Right = right; Bottom = bottom;
			}
			}
		/// <summary>
		/// Native SIZE passed by value to GetImage; inside this class the name Size refers to this
		/// struct, not the WPF one.
		/// </summary>
		public struct Size
		{
#pragma warning disable CS0649
			public int Width;
			public int Height;
#pragma warning restore CS0649
			public Size(int w, int h)
			{
				Width = w;
				Height = h;
			}
		}
		[Flags]
		private enum DwmBlurBehindFlags : uint
		{
			Enable = 0x00000001,
			BlurRegion = 0x00000002,
			TransitionOnMaximized = 0x00000004
		}
		/// <summary>
		/// Mirrors DWM_BLURBEHIND; Flags tells DWM which of the other members to read.
		/// </summary>
		private struct DwmBlurBehindProps
		{
			public DwmBlurBehindFlags Flags;
			public bool Enable;
			public IntPtr BlurRegion;
			public bool TransitionOnMaximized;
		}
		private struct DwmThumbnailProps
		{
			public int Flags;
			public Rect DestinationArea;
			public Rect SourceArea;
			public byte Opacity;
			public bool Visible;
			public bool ClientAreaOnly;
		}

		/// <summary>
		/// 确定当前操作系统是否支持Aero玻璃效果。
		/// </summary>
		/// <returns>表示是否支持玻璃效果的值。</returns>
		public static bool IsGlassSupported()
		{
			// Desktop composition exists only from version 6, so earlier systems skip the DWM
			// call.
			if (Environment.OSVersion.Version.Major < 6) return false;
			try
			{
				var enabled = false;
				DwmIsCompositionEnabled(ref enabled);
				return enabled;
			}
			catch
			{
				// dwmapi.dll未正确安装。
				return false;
			}
		}
		/// <summary>
		/// 获取Aero玻璃背景颜色。
		/// </summary>
		/// <returns>玻璃背景色。</returns>
		public static System.Drawing.Color GetAeroGlassColor()
		{
			if (IsGlassSupported())
			{
				var color = 0; bool blur = false;
				// A nonzero HRESULT falls back to AliceBlue; without glass a fixed pale blue is
				// returned instead.
				var hr = DwmGetColorizationColor(out color, out blur);
				if (hr != 0) return System.Drawing.Color.AliceBlue;
				return System.Drawing.Color.FromArgb(color);
			}
			return System.Drawing.Color.FromArgb(238, 244, 255);
		}
		/// <summary>
		/// 激活DWM从后方模糊效果。
		/// </summary>
		/// <param name="window">窗口对象。</param>
		public static void ActivateBlurBehind(Window window)
		{
			// A native handle is needed for blur. Before one exists, only the brush is changed.
			if(UnderAero)
			{
				if (window.Background is SolidColorBrush) window.Background = Brushes.Transparent;
				var window_intptr = new WindowInteropHelper(window).Handle;
				if (window_intptr != IntPtr.Zero)
				{
					var hwnd = HwndSource.FromHwnd(window_intptr);
					// Both the WPF background and the HWND composition background must be
					// transparent for the DWM blur to show through.
					hwnd.CompositionTarget.BackgroundColor = Colors.Transparent;
					ActivateBlurBehind(window_intptr);
				}
			}
			else window.Background = SystemColors.ControlBrush;
		}
		/// <summary>
		/// 使指定的窗口激活DWM从后方模糊效果。
		/// </summary>
		/// <param name="window">系统窗口对象。</param>
		public static void ActivateBlurBehind(IntPtr window)
		{
			if (IsGlassSupported())
			{
				// Setting the BlurRegion flag with a null region blurs the whole client area.
				var blurBehind = new DwmBlurBehindProps
				{
					Flags = DwmBlurBehindFlags.Enable | DwmBlurBehindFlags.BlurRegion,
					Enable = true,
					BlurRegion = IntPtr.Zero
				};
				DwmEnableBlurBehindWindow(window, ref blurBehind);
			}
		}
		
		/// <summary>
		/// 将最小化的窗口恢复为正常状态。
		/// </summary>
		public static bool RestoreWindow(IntPtr window) => ShowWindow(window, 1);
		/// <summary>
		/// 最小化窗口。
		/// </summary>
		public static bool MinimizeWindow(IntPtr window) => ShowWindow(window, 2);
		/// <summary>
		/// 最大化窗口。
		/// </summary>
		public static bool MaximizeWindow(IntPtr window) => ShowWindow(window, 3);
		/// <summary>
		/// 关闭窗口。
		/// </summary>
		public static void CloseWindow(IntPtr window) => SendMessage(window, 0x10, IntPtr.Zero, IntPtr.Zero);
		/// <summary>
		/// 获取关联打开的程序。
		/// </summary>
		/// <param name="file">相对路径。</param>
		/// <returns>本地文件关联打开的程序。</returns>
		public static string GetAssociatedApplication(string file)
		{
			// A return of 32 or below is an error and yields an empty string. The 1024-character
			// buffer holds the found path.
			var result = new StringBuilder(1024);
			if (FindExecutable(file, null, result) <= 32) return string.Empty;
			return result.ToString();
		}
		/// <summary>
		/// 获取程序或文件关联的32*32图标。
		/// </summary>
		/// <param name="path">文件路径。</param>
		/// <param name="isFile">是否是文件。</param>
		/// <returns>文件相关联图标32*32。</returns>
		public static ImageSource GetIcon32(string path, bool isFile = true)
		{
			var info = new PIFileInfo();
			// 0x0110 combines SHGFI_ICON and SHGFI_USEFILEATTRIBUTES, so the path need not exist.
			// The attribute passed, 0x80 for a normal file or 0x10 for a directory, selects the
			// icon.
			SHGetFileInfo(path, isFile ? 0x80 : 0x10, ref info, Marshal.SizeOf(info), 0x0110);
			if (info.icon == IntPtr.Zero) return null;
			// The icon pixels are copied into a frozen BitmapSource, so the HICON is destroyed
			// afterwards while the image stays usable.
			var icon = Imaging.CreateBitmapSourceFromHIcon(info.icon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
			icon.Freeze();
			DestroyIcon(info.icon);
			return icon;
		}
		/// <summary>
		/// 获取当前文件或程序的HD Icon。
		/// </summary>
		/// <param name="path">文件路径。</param>
		/// <param name="autoDpi">自动缩放。</param>
		/// <returns>文件关联的HD图标。</returns>
		public static ImageSource GetIcon(string path ,bool autoDpi = true)
		{
			IShellItemImageFactory factory = null;
			var icon_intptr = IntPtr.Zero;
			ImageSource icon;
			try
			{
				// At 144 DPI, DisplayScale is 1.5, so 48×48 becomes 72×72; below 120 DPI the size
				// stays 48×48.
				var size = iconSize;
				if (autoDpi)
				{
					size.Width = (int)(size.Width * DisplayScale);
					size.Height = (int)(size.Height * DisplayScale);
				}
				SHCreateItemFromParsingName(path, IntPtr.Zero, iShellImageID, out factory);
				// BiggerSizeOK lets the shell return a larger image, and IconOnly asks for the
				// icon rather than a thumbnail.
				factory.GetImage(size, ShellItemImageFlags.BiggerSizeOK | ShellItemImageFlags.IconOnly, out icon_intptr);

				icon = Imaging.CreateBitmapSourceFromHBitmap(icon_intptr, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
				icon.Freeze();
			}
			catch
			{
				// Any failure, including a bad path, falls back to the 32×32 icon, which can be
				// null.
				icon = PlatformApi.GetIcon32(path);
			}
			finally
			{
				// Runs on both success and failure. It releases the COM object and deletes the
				// HBITMAP, whose pixels the BitmapSource already holds.
				if (factory != null) Marshal.ReleaseComObject(factory);
				if (icon_intptr != IntPtr.Zero) DeleteObject(icon_intptr);
			}
			return icon;
		}
        /// <summary>
        /// 获取屏幕缩放。
        /// </summary>
        /// <returns>DPI。</returns>
        public static int GetDisplayDpi()
        {
            // 88 and 90 are LOGPIXELSX and LOGPIXELSY of the screen DC, and the smaller of the two
            // is used.
            var dc = GetDC(IntPtr.Zero);
            int dpi = Math.Min(GetDeviceCaps(dc, 88), GetDeviceCaps(dc, 90));
            ReleaseDC(IntPtr.Zero, dc);
            return dpi;
        }

		/// <summary>
		/// Cache for Dpi, where 0 means not yet read; a zero result leaves it to be read again next
		/// time.
		/// </summary>
		private static int dpi = 0;
		/// <summary>
		/// 显示器DPI。
		/// </summary>
		public static int Dpi { get { if (dpi == 0) { dpi = GetDisplayDpi(); } return dpi; } }
		/// <summary>
		/// Below 120 DPI there is no scaling; from 120 up the scale is DPI divided by 96. For
		/// example, 120 gives 1.25.
		/// </summary>
		public static double DisplayScale { get { return Dpi < 120 ? 1 : Dpi / 96.0; } }
	}
}
