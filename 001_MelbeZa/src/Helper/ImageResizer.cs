using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace MelbeZa.Helper
{
    /// <summary>
    /// Provides Image Resize functionality with various options.
    /// USAGE: 
    /// var ir = new ImageResizer();
    /// ir.MaxX = 300;
    /// ir.MaxY = 300;
    /// ir.TrimImage = true;
    /// ir.SaveFormat = System.Drawing.Imaging.ImageFormat.Jpeg;
    /// ir.Resize("c:\\path\\to\\sourcefile.jpg","c:\\path\\to\\target.jpg");
    /// </summary>
    public class ImageResizer
    {
        /// <summary>
        /// Maximum width in Pixels the image will have if resized
        /// </summary>
        public int MaxX { get; set; }
        /// <summary>
        /// Maximum height in Pixesl the image will have if resized
        /// </summary>
        public int MaxY { get; set; }
        /// <summary>
        /// Determines whether the image is cut off to fill the maximum 
        /// area specified in MaxX/MaxY. 
        /// If set to FALSE the image is resized to fit inside the area 
        /// specified in MaxX/MaxY
        /// </summary>
        public bool TrimImage { get; set; }

        /// <summary>
        /// Padding or size used to increase image size around the edges.
        /// </summary>
        public int Padding { get; set; }

        /// <summary>
        /// Images default to Bmp output, but we might need to create other versions
        /// such as JPEG, PNG, GIF
        /// </summary>
        public ImageFormat SaveFormat { get; set; }

        /// <summary>
        /// Constructor for the ImageResize
        /// </summary>
        public ImageResizer()
        {
            // Padding is left at 0.
            MaxX = MaxY = 150;
            TrimImage = false;
            SaveFormat = ImageFormat.Bmp;
        }

        /// <summary>
        /// Resizes the image.
        /// </summary>
        /// <param name="source">Source image, filename with path</param>
        /// <param name="target">Target image, filename with path</param>
        /// <returns>True on success, false otherwise</returns>
        public bool Resize(string source, string target)
        {

            using (var image = System.Drawing.Image.FromFile(source, true))
            {
                if (image != null)
                {

                    //try to keep AutoAspectRatio with MaxX AND MaxY set           
                    int origWidth = image.Width;
                    int origHeight = image.Height;
                    int newWidth = origWidth;
                    int newHeight = origHeight;


                    int trimWidth = 0;
                    int trimHeight = 0;

                    //** Determine the size and pad *figure out the proper size.
                    if (origWidth > MaxX || origHeight > MaxY)
                    {
                        if (TrimImage)
                        {
                            //if you want to crop image 
                            //this code makes sure that the image
                            //completely fills the space. Areas that
                            //aren't filled are cut off of the image.
                            double ratio = Math.Max((double)MaxX / origWidth, (double)MaxY / origHeight);
                            newWidth = (int)Math.Ceiling(origWidth * ratio);
                            newHeight = (int)Math.Ceiling(origHeight * ratio);
                            trimWidth = newWidth - MaxX;
                            trimHeight = newHeight - MaxY;
                        }
                        else
                        {
                            //if you want to stretch or shrink image
                            // this code will stretch or shrink the image
                            // to fit the given area
                            double ratio = Math.Min((double)MaxX / origWidth, (double)MaxY / origHeight);
                            newWidth = (int)Math.Ceiling(origWidth * ratio);
                            newHeight = (int)Math.Ceiling(origHeight * ratio);

                        }
                    }

                    // The canvas is the visible area plus Padding on each side. Format16bppRgb555
                    // has no alpha and 5 bits per channel, so transparency and some colour depth
                    // are lost.
                    using (var resizedImage = new Bitmap(newWidth - trimWidth + Padding * 2, newHeight - trimHeight + Padding * 2, System.Drawing.Imaging.PixelFormat.Format16bppRgb555))
                    {

                        var graph = System.Drawing.Graphics.FromImage(resizedImage);
                        var rect = new Rectangle(0, 0, resizedImage.Width, resizedImage.Height);
                        // The white fill shows in the padding and behind any transparent source
                        // pixels.
                        graph.FillRectangle(System.Drawing.Brushes.White, rect);
                        graph.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        // The negative offset centres the crop. With trimWidth 75, the image is
                        // drawn at x = -37, so integer division cuts one more column on the right
                        // than on the left.
                        graph.DrawImage(image, -(trimWidth / 2) + Padding, -(trimHeight / 2) + Padding, newWidth, newHeight);

                        // Save the new image
                        resizedImage.Save(target, this.SaveFormat);
                        return true;
                    }

                }
            }
            return false; //something went wrong

        }


        public bool Resize2(string source, string target, int width, int trim)
        {

            using (var image = System.Drawing.Image.FromFile(source, true))
            {
                if (image != null)
                {

                    // Copies the top-left (width - trim) square of the source at 1:1 with no
                    // scaling, e.g. width 200 and trim 50 give a 150x150 crop. width - trim must
                    // be positive or the Bitmap constructor throws.
                    Bitmap img = new Bitmap(width - trim, width - trim, System.Drawing.Imaging.PixelFormat.Format16bppRgb555);

                    using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(img))
                    {
                        graphics.DrawImage(image, new Rectangle(0, 0, width - trim, width - trim), new Rectangle(0, 0, width - trim, width - trim), GraphicsUnit.Pixel);

                        // Save the new image
                        img.Save(target, this.SaveFormat);
                        return true;

                    }

                }
            }
            return false; //something went wrong

        }
    }
}
