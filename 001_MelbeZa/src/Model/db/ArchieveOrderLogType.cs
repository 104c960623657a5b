/*
 * Order-level log kinds: check printing, kitchen sends, amount and percentage discounts.
 */
using Newtonsoft.Json;

namespace MelbeZa.Model.db
{
    public enum ArchieveOrderLogType
    {
        PRINT_CHECK ,
        SEND_KITCHEN,
        DISC_AMT,
        DISC_PCT,
    }
}
