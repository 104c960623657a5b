using System;
using System.Drawing;
using System.IO;

namespace MelbeZa.Helper
{
    /// <summary>
    /// Turns an image into an 8-bit grayscale BMP (256-entry gray palette, rows bottom-up and
    /// padded to 4 bytes), as a file or as the bytes of one.
    /// </summary>
    public static class GrayBMP_File
    {
        public static void CreateGrayBitmapFile(Image src, string path)
        {
            File.WriteAllBytes(path, CreateGrayBitmapArray(src));
        }

        public static byte[] CreateGrayBitmapArray(Image src)
        {
            using (var bitmap = new Bitmap(src))
            {
                int width = bitmap.Width, height = bitmap.Height;
                int stride = (width + 3) & ~3;
                int offset = 14 + 40 + 256 * 4;
                var bmp = new byte[offset + stride * height];

                // File header, then the BITMAPINFOHEADER.
                bmp[0] = (byte)'B';
                bmp[1] = (byte)'M';
                BitConverter.GetBytes(bmp.Length).CopyTo(bmp, 2);
                BitConverter.GetBytes(offset).CopyTo(bmp, 10);
                BitConverter.GetBytes(40).CopyTo(bmp, 14);
                BitConverter.GetBytes(width).CopyTo(bmp, 18);
                BitConverter.GetBytes(height).CopyTo(bmp, 22);
                BitConverter.GetBytes((short)1).CopyTo(bmp, 26);
                BitConverter.GetBytes((short)8).CopyTo(bmp, 28);
                BitConverter.GetBytes(stride * height).CopyTo(bmp, 34);
                BitConverter.GetBytes(256).CopyTo(bmp, 46);

                for (int i = 0; i < 256; i++)
                {
                    bmp[54 + i * 4] = bmp[55 + i * 4] = bmp[56 + i * 4] = (byte)i;
                }

                for (int y = 0; y < height; y++)
                {
                    int row = offset + (height - 1 - y) * stride;
                    for (int x = 0; x < width; x++)
                    {
                        Color c = bitmap.GetPixel(x, y);
                        bmp[row + x] = (byte)((c.R * 299 + c.G * 587 + c.B * 114) / 1000);
                    }
                }
                return bmp;
            }
        }
    }
}
