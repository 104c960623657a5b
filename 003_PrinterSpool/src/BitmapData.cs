/*
 * Holds a row-major grid of dots together with its width and height in dots.
 */
using System.Collections;

namespace PrinterSpool
{
    public class BitmapData
    {
        public BitArray Dots { get; set; }
        public int Height { get; set; }
        public int Width { get; set; }
    }
}
