using Microsoft.PointOfService;

namespace PrinterSpool
{
    /// <summary>
    /// Values used to specify the horizontal alignment for drawing operations.
    /// </summary>
    public enum HorizontalAlignment
    {
        /// <summary>
        /// Aligns text or objects to the left side. 
        /// </summary>
        Left = 0, 
        /// <summary>
        ///  Aligns text or objects to the center.
        /// </summary>
        Center = 1,
        /// <summary>
        /// Aligns text characters or objects to the right side. 
        /// </summary>
        Right = 2,
        /// <summary>
        /// Stretches the object, if necessary, to fill the top to bottom position.
        /// </summary>
        Stretch = 3
    }
}
