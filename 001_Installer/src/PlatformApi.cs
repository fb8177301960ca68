/*
 * Wraps Windows shell, GDI, window and desktop-composition calls for the installer.
 * GetAssociatedApplication looks up which program opens a file, and GetIcon loads a shell icon,
 * copies it into a managed Bitmap and then releases the native handle.
 */
using System;
using System.Text;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Installer
{
    /// <summary>
    /// A collection of OS APIs.
    /// </summary>
    public static class PlatformApi
    {
        /// <summary>
        /// The field order must match the native margins layout (left, right, top, bottom), even
        /// though the constructor takes left, top, right, bottom.
        /// </summary>
        public struct Margins
        {
            public int Left;
            public int Right;
            public int Top;
            public int Bottom;

            public Margins(int left, int top, int right, int bottom)
            {
                Left = left;
                Top = top;
                Right = right;
                Bottom = bottom;
            }
        }

        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr pointer);

        [DllImport("dwmapi.dll")]
        public static extern void DwmIsCompositionEnabled(ref Boolean pfEnabled);

        [DllImport("dwmapi.dll")]
        public static extern int DwmExtendFrameIntoClientArea(IntPtr hWnd, ref Margins pMarInset);

        [DllImport("user32")]
        public static extern bool DestroyIcon(IntPtr handle);

        [DllImport("user32")]
        public static extern IntPtr FindWindow(string cls, string name);

        [DllImport("shell32")]
        private static extern int FindExecutable(string file, string folder, StringBuilder result);

        [DllImport("shell32")]
        private static extern IntPtr SHGetFileInfo(String path, Int32 attrs, ref PIFileInfo result, Int32 fileInfo, Int32 flags);

        public static string GetAssociatedApplication(string file)
        {
            StringBuilder builder = new StringBuilder(1024);
            // FindExecutable returns a value greater than 32 on success, so any smaller value
            // yields an empty string instead of a path.
            return (FindExecutable(file, null, builder) > 32) ? builder.ToString() : String.Empty;
        }

        public static Bitmap GetIcon(string path, bool isFile = true)
        {
            PIFileInfo fileInfo = new PIFileInfo();

            // The attribute value passed depends on whether a file or a folder icon is wanted.
            PlatformApi.SHGetFileInfo(path,
                isFile ? 0x00000080 : 0x00000010,
                ref fileInfo, Marshal.SizeOf(fileInfo), 0x00000100 | 0x00000010);

            if (fileInfo.icon == IntPtr.Zero)
                return null;

            // ToBitmap copies the icon first, so the native handle can be destroyed right after
            // without affecting the returned Bitmap.
            Bitmap icon = Icon.FromHandle(fileInfo.icon).ToBitmap();
            DestroyIcon(fileInfo.icon);
            return icon;
        }


        /// <summary>
        /// The two fixed-size string buffers must keep these lengths so that Marshal.SizeOf reports
        /// the size the shell call expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct PIFileInfo
        {
            public IntPtr icon;

            public Int32 iconIndex;

            public UInt32 attributes;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public String szDisplayName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public String szTypeName;
        };
    }
}
