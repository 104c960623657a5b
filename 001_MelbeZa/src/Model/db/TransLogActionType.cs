/*
 * Action codes for transaction log entries, covering quantity, price, discounts, voids, refunds,
 * splits, tax, service charge, payment, kitchen sends and check printing. Values are implicit from
 * 0, so inserting a member mid-list renumbers those after it.
 */
using Newtonsoft.Json;

namespace MelbeZa.Model.db
{
    public enum TransLogActionType
    {
        ADD_QTY,
        REDUCE_QTY,
        UPDATE_PRICE,
        DISC_PCT_ITEM,
        DISC_AMT_ITEM,
        DISC_PCT,
        DISC_AMT,
        DISC_VOUCHER,
        DISC_VOUCHER_PCT_ITEM,
        DISC_VOUCHER_AMT_ITEM,
        VOID_ORDER,
        FULL_REFUND,
        PARTIAL_REFUND,
        SPLIT_ORDER,
        VOID_ITEM,
        VOID_ADDON,
        APPLY_TAX,
        APPLY_SVC_CHARGE,
        REMOVE_TAX,
        REMOVE_SVC_CHARGE,
        UPDATE_PAYMENT,
        SEND_KITCHEN,
        PRINT_CHECK,
    }
}
