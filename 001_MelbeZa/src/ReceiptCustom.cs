using CrystalDecisions.CrystalReports.Engine;

namespace MelbeZa
{
    /// <summary>
    /// The custom receipt report; CustomReceiptWindow loads its layout from ReceiptCustom.rpt.
    /// </summary>
    public class ReceiptCustom : ReportDocument
    {
    }

    /// <summary>
    /// The custom delivery-order report; CustomReceiptWindow loads its layout from
    /// ReceiptCustom_DO.rpt.
    /// </summary>
    public class ReceiptCustom_DO : ReportDocument
    {
    }
}
