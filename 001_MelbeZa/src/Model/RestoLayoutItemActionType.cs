/*
 * Actions on a restaurant layout item: sit, block, unblock, pay, change table.
 */
using Newtonsoft.Json;

namespace MelbeZa.Model
{
    public enum RestoLayoutItemActionType
    {
        SIT_HERE,
        BLOCK,
        UNBLOCK,
        PAY,
        CHANGE_TABLE,
    }
}
