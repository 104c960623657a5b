namespace MelbeZa.Model
{
    /// <summary>
    /// The result of a stock check: IsShortage with the alert's title and message, or an error.
    /// </summary>
    public class ValidateStock
    {
        public bool IsShortage { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string Error { get; set; }
    }
}
