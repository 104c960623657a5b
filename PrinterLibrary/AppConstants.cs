namespace PrinterLibrary
{
    /// <summary>Constants shared by the programs that print through this library.</summary>
    public static class AppConstants
    {
    }
}
