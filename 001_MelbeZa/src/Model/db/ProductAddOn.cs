/*
 * Models a product add-on as read from JSON, with each mapped member carrying matching DataMember
 * and JsonProperty names, plus unmapped properties that hold screen state such as selection,
 * enablement and title rows. Because the class is marked [DataContract], both Json.NET and
 * DataContractSerializer treat it as opt-in, so only attributed members are read or written.
 * LinkDetail carries no such mark, so Json.NET maps all of its public properties.
 */
using Newtonsoft.Json;
using MelbeZa.Helper;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MelbeZa.Model.db
{
    [DataContract]
    public class ProductAddOn
    {
        [DataMember(Name = "id"), JsonProperty("id")]
        public long Id { get; set; }

        [DataMember(Name = "name"), JsonProperty("name")]
        public string Name { get; set; }

        [DataMember(Name = "price"), JsonProperty("price")]
        public decimal Price { get; set; }

        /// <summary>
        /// Kept nullable so a missing or null view_order can be read without error; the attributes
        /// sit on this private field rather than on ViewOrder, so the field itself is what gets
        /// mapped.
        /// </summary>
        [DataMember(Name = "view_order"), JsonProperty("view_order")]
        private int? viewOrder;
        /// <summary>
        /// Exposes the stored order with null folded to 0, so an add-on sent without view_order
        /// sorts as 0.
        /// </summary>
        public int ViewOrder
        {
            get
            {
                return viewOrder ?? 0;
            }
            set
            {
                viewOrder = value;
            }
        }

        [DataMember(Name = "status"), JsonProperty("status")]
        public string Status { get; set; }

        [DataMember(Name = "product_id"), JsonProperty("product_id")]
        public long ProductId { get; set; }

        [DataMember(Name = "currency_id"), JsonProperty("currency_id")]
        public string CurrencyID { get; set; }

        [DataMember(Name = "link_detail"), JsonProperty("link_detail")]
        public LinkDetail LinkDetail { get; set; }

        [DataMember(Name = "ojek_online_marking_prices"), JsonProperty("ojek_online_marking_prices")]
        public List<OjekOnlineMarkingPrice> OjekOnlineMarkingPrices { get; set; }

        /// <summary>
        /// IsSelected, IsEnabled, IsNotFirst and IsTitle have no mapping attributes, so JSON never
        /// sets them; IsEnabled and IsNotFirst start as true.
        /// </summary>
        public bool IsSelected { set; get; }

        public bool IsEnabled { set; get; } = true;

        public bool IsNotFirst { set; get; } = true;

        public bool IsTitle { set; get; }

        /// <summary>
        /// Always the inverse of IsTitle and cannot be set on its own.
        /// </summary>
        public bool IsNotTitle
        {
            get
            {
                return !IsTitle;
            }
        }

        public string PreviewName { set; get; }

        /// <summary>
        /// Price formatted through NumberFormat.ToString; recomputed on each read, so it follows
        /// later changes to Price.
        /// </summary>
        public string FPrice
        {
            get
            {
                return NumberFormat.ToString(Price);
            }
        }
    }

    public class LinkDetail
    {
        [DataMember(Name = "product_id"), JsonProperty("product_id")]
        public long? ProductID { get; set; }

        [DataMember(Name = "product_variant_id"), JsonProperty("product_variant_id")]
        public long? ProductVariantID { get; set; }

        [DataMember(Name = "product_qty"), JsonProperty("product_qty")]
        public decimal ProductQty { get; set; }

        [DataMember(Name = "stock"), JsonProperty("stock")]
        public decimal Stock { get; set; }
    }
}
