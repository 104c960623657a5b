/*
 * Object kinds a transaction log entry refers to; SALES_ORDER is pinned to 1.
 */
using Newtonsoft.Json;

namespace MelbeZa.Model.db
{
    public enum TransLogObjectType
    {
        SALES_ORDER = 1,
    }
}
