/*
 * Item-level log kinds: quantity reduction, void, and amount, percentage or voucher discounts.
 */
using Newtonsoft.Json;

namespace MelbeZa.Model.db
{
    public enum ArchieveItemLogType
    {
        REDUCE_QTY,
        VOID_ITEM,
        DISC_AMT_ITEM,
        DISC_PCT_ITEM,
        DISC_VOUCHER_PCT_ITEM,
        DISC_VOUCHER_AMT_ITEM,
    }
}
