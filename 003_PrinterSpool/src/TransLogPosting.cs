namespace PrinterSpool
{
    /// <summary>
    /// An entry of an order's transaction log (SalesOrderExtra.Logger). The printouts read none of
    /// its fields, so it carries none.
    /// </summary>
    public class TransLogPosting
    {
    }
}
