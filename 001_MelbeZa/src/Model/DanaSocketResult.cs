/*
 * The property names are the snake_case wire keys themselves, so Json.NET maps them without
 * attributes.
 */
namespace MelbeZa.Model
{
    public class DanaSocketResult
    {
        public string payment_reference_id { get; set; }
        public int payment_status { get; set; }
        public string transaction_sn { get; set; }
        public string error { get; set; }
    }
}
