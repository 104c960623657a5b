namespace MelbeZa.Helper
{
    /// <summary>
    /// A position in degrees, as Utility.GetLocation reads it; 0, 0 when unknown.
    /// </summary>
    public class GPS
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }
}
