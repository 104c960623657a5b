/*
 * Holds courier tariff quotes read from JSON, a wrapper with the quote list and an error string,
 * and a simple id and name choice of cost calculation mode. ShippingTariff adds display properties
 * for a title, a formatted total and a two-character icon text.
 */
using Newtonsoft.Json;
using MelbeZa.Helper;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MelbeZa.Model
{
    public class ShippingTariff
    {
        [DataMember(Name = "courier_id")]
        [JsonProperty("courier_id")]
        public String CourierId { get; set; }

        [DataMember(Name = "courier_name")]
        [JsonProperty("courier_name")]
        public String CourierName { get; set; }

        [DataMember(Name = "type")]
        [JsonProperty("type")]
        public String Type { get; set; }

        [DataMember(Name = "service_type_name")]
        [JsonProperty("service_type_name")]
        public String ServiceTypeName { get; set; }

        [DataMember(Name = "etd_days")]
        [JsonProperty("etd_days")]
        public String ETDDays { get; set; }

        [DataMember(Name = "total_tariff")]
        [JsonProperty("total_tariff")]
        public Decimal TotalTariff { get; set; }

        /// <summary>
        /// The title is built from CourierId and Type, not CourierName, so id "abc" with type "reg"
        /// gives "abc - reg".
        /// </summary>
        public String Title
        {
            get
            {
                return String.Format("{0} - {1}", CourierId, Type);
            }
        }

        public String FTotalTariff
        {
            get
            {
                return NumberFormat.ToString(TotalTariff);
            }
        }

        public String IconContent
        {
            get
            {
                // A null courier name gives an empty icon text instead of being passed to
                // Utility.GetFirstTwoChars.
                if (CourierName == null)
                {
                    return "";
                }
                return Utility.GetFirstTwoChars(CourierName);
            }
        }
    }

    /// <summary>
    /// Data carries the quotes and Error the message; a key missing from the reply leaves its
    /// property null.
    /// </summary>
    public class ShippingTariffResult
    {
        [DataMember(Name = "data")]
        [JsonProperty("data")]
        public List<ShippingTariff> Data { get; set; }


        [DataMember(Name = "error")]
        [JsonProperty("error")]
        public string Error { get; set; }
    }

    public class ShippingCostCalculationMode
    {
        public long Id { get; set; }
        public String Name { get; set; }
    }

    
}
