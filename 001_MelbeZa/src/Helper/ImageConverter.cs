/*
 * Converts between GDI+ Image objects and byte arrays through in-memory streams. imageToByteArray
 * always encodes as BMP, whatever the source format.
 */
using System.Drawing;
using System.IO;
using System.Linq;

namespace MelbeZa.Helper
{
    public static class ImageConverter
    {
        public static byte[] imageToByteArray(Image imageIn)
        {
            MemoryStream ms = new MemoryStream();
            imageIn.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
            return ms.ToArray();
        }

        public static Image byteArrayToImage(byte[] byteArrayIn)
        {
            // The stream stays open because Image.FromStream needs it for as long as the image
            // lives.
            MemoryStream ms = new MemoryStream(byteArrayIn);
            Image returnImage = Image.FromStream(ms);
            return returnImage;
        }
    }
}
