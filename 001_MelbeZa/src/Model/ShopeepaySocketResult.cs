/*
 * The property names equal the snake_case wire keys, so Json.NET maps them with no attributes.
 */
namespace MelbeZa.Model
{
    public class ShopeepaySocketResult
    {
        public string payment_reference_id { get; set; }
        public int payment_status { get; set; }
        public string transaction_sn { get; set; }
        public string error { get; set; }
    }
}
