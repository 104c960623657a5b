using MessagingToolkit.QRCode.Codec;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MelbeZa.Helper
{
    // The QR helpers of Utility, kept apart while the QR libraries' stand-ins are not in the build.
    public partial class Utility
    {
        /// <summary>
        /// Encodes at scale 8, so each QR module becomes 8 pixels. If encoding fails, the error is
        /// swallowed and an empty BitmapImage is returned.
        /// </summary>
        public static ImageSource GetQRCodeBitmap(string text, int width)
        {
            BitmapImage bitmap = new BitmapImage();

            try
            {
                QRCodeEncoder qe = new QRCodeEncoder();
                qe.QRCodeScale = 8;
                Bitmap img = qe.Encode(text);

                MemoryStream ms = new MemoryStream();
                img.Save(ms, ImageFormat.Bmp);
                bitmap.BeginInit();
                // Save leaves the stream at its end, so it must be rewound before the BitmapImage
                // reads it.
                ms.Seek(0, SeekOrigin.Begin);
                bitmap.StreamSource = ms;
                bitmap.EndInit();
            }
            catch (Exception e) { string err = e.Message; }
            return bitmap;
        }
        /// <summary>
        /// Writes the raw QR as res_&lt;fileName&gt;, then a copy resized to at most width x width
        /// with 50 padding as &lt;fileName&gt;. Returns the resized file's path, or null after any
        /// failure.
        /// </summary>
        public static string GetQRCodeBitmapUrl(string text, int width, string fileName)
        {
            string fullPath = null;

            try
            {
                QRCodeEncoder qe = new QRCodeEncoder();
                qe.QRCodeScale = 8;

                using (Bitmap img = qe.Encode(text))
                {
                    int folderType = (int)Environment.SpecialFolder.CommonApplicationData;
                    string archi = Convert.ToBoolean(Application.ResourceAssembly.Location.Contains("x86")) ? "x86" : "x64";
                    string mainPath = Environment.GetFolderPath((Environment.SpecialFolder)folderType);
                    string filePath = mainPath + "\\MelbeZa\\" + archi + "\\" + fileName;
                    string filePath2 = mainPath + "\\MelbeZa\\" + archi + "\\res_" + fileName;

                    // Old outputs are removed first, so a failed run leaves no stale image behind
                    // under the same name.
                    if (File.Exists(filePath2))
                    {
                        File.Delete(filePath2);
                    }

                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }
                    img.Save(filePath2, ImageFormat.Png);

                    ImageResizer resizer = new ImageResizer
                    {
                        MaxX = width,
                        MaxY = width,
                        Padding = 50,
                        TrimImage = true
                    };
                    resizer.Resize(filePath2, filePath);
                    fullPath = filePath;
                }
            }
            catch (Exception ex)
            {
                string message = ex.InnerException?.Message;
            }

            return fullPath;
        }

        /// <summary>
        /// Error correction L, 5 pixels per module and a two-module quiet zone. A 21-module code
        /// therefore needs (21 + 4) * 5 = 125 pixels inside the width x width Gray8 bitmap.
        /// </summary>
        public static WriteableBitmap GetQRCodeImage(string text, int width)
        {
            Gma.QrCodeNet.Encoding.QrCode code;
            new Gma.QrCodeNet.Encoding.QrEncoder(Gma.QrCodeNet.Encoding.ErrorCorrectionLevel.L).TryEncode(text, out code);

            Gma.QrCodeNet.Encoding.Windows.Render.WriteableBitmapRenderer renderer;
            renderer = new Gma.QrCodeNet.Encoding.Windows.Render.WriteableBitmapRenderer(new Gma.QrCodeNet.Encoding.Windows.Render.FixedModuleSize(5, Gma.QrCodeNet.Encoding.Windows.Render.QuietZoneModules.Two), Colors.Black, Colors.White);
            WriteableBitmap bitmap = new WriteableBitmap(width, width, 96, 96, PixelFormats.Gray8, null);
            renderer.Draw(bitmap, code.Matrix);

            return bitmap;
        }
    }
}
