// Stand-in for Gma.QrCodeNet's WPF renderer (Gma.QrCodeNet.Encoding.Windows.Render), which no registry serves.
// It paints a BitMatrix into a Gray8 or 32-bit WriteableBitmap: a fixed number of pixels a module, after a quiet zone.
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Gma.QrCodeNet.Encoding.Windows.Render {
    public enum QuietZoneModules { Two = 2 }

    public class FixedModuleSize {
        public FixedModuleSize(int moduleSize, QuietZoneModules quietZoneModules) {
            ModuleSize = moduleSize;
            QuietZoneModules = quietZoneModules;
        }

        public int ModuleSize { get; }

        public QuietZoneModules QuietZoneModules { get; }
    }

    public class WriteableBitmapRenderer {
        private readonly FixedModuleSize size;
        private readonly Color darkColor;
        private readonly Color lightColor;

        public WriteableBitmapRenderer(FixedModuleSize size, Color darkColor, Color lightColor) {
            this.size = size;
            this.darkColor = darkColor;
            this.lightColor = lightColor;
        }

        public void Draw(WriteableBitmap bitmap, BitMatrix matrix) {
            int bytesPerPixel = (bitmap.Format.BitsPerPixel + 7) / 8;
            if (bitmap.Format != PixelFormats.Gray8 && bytesPerPixel != 4)
                throw new NotSupportedException("Only Gray8 and 32-bit bitmaps are drawn: " + bitmap.Format);
            int width = bitmap.PixelWidth, height = bitmap.PixelHeight, stride = width * bytesPerPixel;
            byte[] dark = PixelBytes(darkColor, bytesPerPixel), light = PixelBytes(lightColor, bytesPerPixel);
            byte[] pixels = new byte[stride * height];
            int offset = (int)size.QuietZoneModules * size.ModuleSize;
            for (int y = 0; y < height; y++) {
                for (int x = 0; x < width; x++) {
                    int moduleX = (x - offset) / size.ModuleSize, moduleY = (y - offset) / size.ModuleSize;
                    bool isDark = x >= offset && y >= offset && moduleX < matrix.Width && moduleY < matrix.Width
                        && matrix[moduleX, moduleY];
                    Buffer.BlockCopy(isDark ? dark : light, 0, pixels, y * stride + x * bytesPerPixel, bytesPerPixel);
                }
            }
            bitmap.WritePixels(new Int32Rect(0, 0, width, height), pixels, stride, 0);
        }

        private static byte[] PixelBytes(Color color, int bytesPerPixel) {
            if (bytesPerPixel == 1)
                return new[] { (byte)(0.299 * color.R + 0.587 * color.G + 0.114 * color.B) };
            return new[] { color.B, color.G, color.R, color.A };
        }
    }
}
