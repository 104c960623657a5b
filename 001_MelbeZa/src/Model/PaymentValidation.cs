/*
 * Holds the outcome of a payment check, where blocking is derived from Message rather than stored.
 */
namespace MelbeZa.Model
{
    public class PaymentValidation
    {
        /// <summary>
        /// Any non-null Message, empty or not, reports blocked; only null reports unblocked.
        /// </summary>
        public bool IsBlocked
        {
            get
            {
                if (this.Message != null)
                {
                    return true;
                }
                return false;
            }
        }

        public string Message { get; set; }
        public bool Popup { get; set; }
    }
}
