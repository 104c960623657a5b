using MelbeZa.Model.db;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace MelbeZa.RestResult
{
    /// <summary>
    /// A voucher as discountvoucher/sync sends it. Its extra, and the promo inside it, may come as
    /// JSON objects, which the local DiscountVoucher keeps as JSON text.
    /// </summary>
    public class DiscountVoucherSync
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Fields { get; set; }

        public DiscountVoucher GetDiscountVoucher()
        {
            JObject voucher = new JObject();
            foreach (var field in Fields)
            {
                voucher[field.Key] = field.Value;
            }
            if (voucher["extra"] is JObject extra)
            {
                if (extra["promo"] is JContainer promo)
                {
                    extra["promo"] = promo.ToString(Formatting.None);
                }
                voucher["extra"] = extra.ToString(Formatting.None);
            }
            return voucher.ToObject<DiscountVoucher>();
        }
    }
}
