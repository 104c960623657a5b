namespace MelbeZa.Data
{
    /// <summary>
    /// The answer of the BCA EDC card terminal to a request, as EDCDelegate hands it on: the
    /// transaction type, the response code and the invoice number.
    /// </summary>
    public class EDCBCAResponseMessage
    {
        public string TransType { get; set; }

        public string RespCode { get; set; }

        public string InvoiceNumber { get; set; }
    }
}
