using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ManaRing.Services
{
    /// <summary>
    /// Loads the icon that the launcher and the settings previews show for an item.
    /// </summary>
    public static class LauncherIconLoader
    {
        private const uint SHGFI_ICON = 0x000000100;
        private const uint SHGFI_LARGEICON = 0x000000000;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// Returns the image file named by iconPath, else the shell icon of filePath, or null when
        /// there is nothing to show. The path boxes call this on every keystroke, so a half-typed
        /// path or a file that isn't an image gives null instead of throwing.
        /// </summary>
        public static ImageSource Load(string filePath, string iconPath, bool transparentBackground)
        {
            var image = LoadImageFile(Expand(iconPath)) ?? LoadShellIcon(Expand(filePath));
            if (image == null) return null;
            if (transparentBackground) image = MakeBackgroundTransparent(image);
            image.Freeze();
            return image;
        }

        private static string Expand(string path)
        {
            return string.IsNullOrEmpty(path) ? null : Environment.ExpandEnvironmentVariables(path);
        }

        private static BitmapSource LoadImageFile(string path)
        {
            if (path == null || !File.Exists(path)) return null;
            try
            {
                // OnLoad reads the whole file now and closes it, so the user can still replace or
                // delete the icon file while the window shows it.
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    var image = new BitmapImage();
                    image.BeginInit();
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = stream;
                    image.EndInit();
                    return image;
                }
            }
            catch (Exception)
            {
                // No decoder for the file, a damaged image, or a file that can't be read.
                return null;
            }
        }

        private static BitmapSource LoadShellIcon(string path)
        {
            if (path == null || (!File.Exists(path) && !Directory.Exists(path))) return null;
            var info = new SHFILEINFO();
            // The icon that Explorer shows, which also covers folders, shortcuts and files
            // without an icon of their own.
            if (SHGetFileInfo(path, 0, ref info, (uint)Marshal.SizeOf(info), SHGFI_ICON | SHGFI_LARGEICON) == IntPtr.Zero || info.hIcon == IntPtr.Zero) return null;
            try
            {
                return Imaging.CreateBitmapSourceFromHIcon(info.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                DestroyIcon(info.hIcon);
            }
        }

        private static BitmapSource MakeBackgroundTransparent(BitmapSource source)
        {
            var bgra = new FormatConvertedBitmap(source, PixelFormats.Bgra32, null, 0);
            var stride = bgra.PixelWidth * 4;
            var pixels = new byte[stride * bgra.PixelHeight];
            bgra.CopyPixels(pixels, stride, 0);
            if (pixels.Length == 0) return source;
            // The top-left pixel gives the background colour; only exact matches are cleared, so
            // a shade close to it inside the icon stays.
            var background = BitConverter.ToInt32(pixels, 0);
            for (var i = 0; i < pixels.Length; i += 4)
            {
                if (BitConverter.ToInt32(pixels, i) == background)
                {
                    pixels[i] = pixels[i + 1] = pixels[i + 2] = pixels[i + 3] = 0;
                }
            }
            return BitmapSource.Create(bgra.PixelWidth, bgra.PixelHeight, source.DpiX, source.DpiY, PixelFormats.Bgra32, null, pixels, stride);
        }
    }
}
