/*
 * Defines the JSON-mapped models for extra sales-order data, using snake_case keys through
 * Newtonsoft JsonProperty and matching DataMember names. SalesOrderExtra inherits every field of
 * SalesOrderExtraOLD and adds a nested tax summary, so one payload fills both levels. Deposit data
 * is held as a loosely typed object, and DepositSummaryConverter turns it into a DepositSummary on
 * each read. Courier shipping data nests from GosendShippingLog through Gosend and GosendDetail
 * down to a list of GoSendLog entries. CollectionInfo keeps its dates in private fields that its
 * public properties pass through Helper.Utility.ValidDatetime.
 */
using Newtonsoft.Json;
using MelbeZa.Model.posting;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace MelbeZa.Model.db
{
    /// <summary>
    /// Tax summary nested under summary_tax. Its is_tax_11_12 key is read apart from the key of the
    /// same name on SalesOrderExtraOLD, because the two sit at different depths of the JSON.
    /// </summary>
    public class SummaryTax
    {
        
        [DataMember(Name = "tax_rate"), JsonProperty("tax_rate")]
        public decimal TaxRate { get; set; }
        
        [DataMember(Name = "price_tax_included"), JsonProperty("price_tax_included")]
        public bool PriceTaxIncluded { get; set; }
        
        [DataMember(Name = "is_tax_11_12"), JsonProperty("is_tax_11_12")]
        public bool IsTax11_12 { get; set; }
        
        [DataMember(Name = "tax_included_amount"), JsonProperty("tax_included_amount")]
        public decimal TaxIncludedAmount { get; set; }
    }

    /// <summary>
    /// Adds only SummaryTax and takes every other key from the base class, so code that reads the
    /// older fields works the same on either type.
    /// </summary>
    public class SalesOrderExtra : SalesOrderExtraOLD
    {
        [DataMember(Name = "summary_tax"), JsonProperty("summary_tax")]
        public SummaryTax SummaryTax { get; set; }
    }

    /// <summary>
    /// Base set of order-level extras. Besides plain mapped values, it offers a typed view of the
    /// deposit data and a helper that builds one.
    /// </summary>
    public class SalesOrderExtraOLD
    {
        [DataMember(Name = "non_tax_amount"), JsonProperty("non_tax_amount")]
        public decimal NonTaxAmount { get; set; }
        
        [DataMember(Name = "loaded_by_id"), JsonProperty("loaded_by_id")]
        public long LoadedById { get; set; }
        
        [DataMember(Name = "loaded_by_name"), JsonProperty("loaded_by_name")]
        public string LoadedByName { get; set; }
        
        [DataMember(Name = "grab_fund_promo"), JsonProperty("grab_fund_promo")]
        public decimal GrabFundPromo { get; set; }
        
        [DataMember(Name = "trans_fee_amount"), JsonProperty("trans_fee_amount")]
        public decimal TransFeeAmount { get; set; }
        
        [DataMember(Name = "collection_info"), JsonProperty("collection_info")]
        public CollectionInfo CollectionInfo { get; set; }
        
        [DataMember(Name = "self_order_no"), JsonProperty("self_order_no")]
        public string SelfOrderNo { get; set; }
        
        [DataMember(Name = "sales_order_no"), JsonProperty("sales_order_no")]
        public string SalesOrderNo { get; set; }
        
        [DataMember(Name = "shipping_ll"), JsonProperty("shipping_ll")]
        public string ShippingLl { get; set; }

        
        [DataMember(Name = "is_deposit"), JsonProperty("is_deposit")]
        public bool IsDeposit { get; set; }
        
        /// <summary>
        /// Typed as object so the key can hold whatever form the JSON carries. After Newtonsoft
        /// deserialization it is, for example, a JObject for a JSON object, a string for a JSON
        /// string, or null. DepositSummaryConverter handles each of these forms.
        /// </summary>
        [DataMember(Name = "deposit_summary"), JsonProperty("deposit_summary")]
        public object DepositSummary { get; set; }

        
        /// <summary>
        /// Courier booking data, reached through ShippingLog.Gosend.Detail. Any level can be null
        /// when its key is missing.
        /// </summary>
        [DataMember(Name = "shipping_log"), JsonProperty("shipping_log")]
        public GosendShippingLog ShippingLog { get; set; }


        
        [DataMember(Name = "posted_to_backoffice"), JsonProperty("posted_to_backoffice")]
        public bool PostedToBackoffice { get; set; }


        
        [DataMember(Name = "is_tax_11_12"), JsonProperty("is_tax_11_12")]
        public bool IsTax1112 { get; set; }

        
        /// <summary>
        /// Posting log entries kept as received. The list is null when the key is missing.
        /// </summary>
        [DataMember(Name = "logger"), JsonProperty("logger")]
        public List<TransLogPosting> Logger { get; set; }

        
        [DataMember(Name = "order_from"), JsonProperty("order_from")]
        public string OrderFrom { get; set; }

        
        /// <summary>
        /// JsonIgnore keeps this view out of the JSON, so only deposit_summary is written. A read
        /// returns the stored instance when it already is a DepositSummary. Otherwise it returns a
        /// new object parsed on every call, so changes to a parsed result are lost unless it is
        /// assigned back through the setter.
        /// </summary>
        [JsonIgnore]
        public DepositSummary DepositSummaryConverter
        {
            get
            {
                try
                {
                    // A null value gives a zeroed DepositSummary that is not stored. Any other
                    // non-DepositSummary value makes the cast throw InvalidCastException, which
                    // falls to the catch.
                    return (DepositSummary)(this.DepositSummary ?? new DepositSummary());// "{\"beginning\":1000000.0,\"topup\":0.0,\"balance\":672628.88}"
                }catch(System.Exception e)
                {
                    // ToString of a JObject yields its JSON text and a string yields itself, so
                    // both forms reach the text parsing below.
                    string str = this.DepositSummary.ToString();

                    // Pipe form is "beginning|topup|balance", for example "1000000|0|672628.88".
                    // Fewer than three parts throws IndexOutOfRange, and the numbers are parsed
                    // with the invariant culture.
                    if (str.Contains("|")) 
                    {
                        string[] number = str.Split(new char[] { '|' });

                        return new DepositSummary() { Beginning = decimal.Parse(number[0], System.Globalization.CultureInfo.InvariantCulture), Topup = decimal.Parse(number[1], System.Globalization.CultureInfo.InvariantCulture), Balance = decimal.Parse(number[2], System.Globalization.CultureInfo.InvariantCulture)};
                    }


                    // Text without a pipe is read as JSON, like the object text shown beside the
                    // cast. If this parse also fails, the exception leaves the getter uncaught.
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<DepositSummary>(str);
                }
            }
            // Storing a typed DepositSummary makes later reads take the direct cast path and
            // return this same instance.
            set
            {
                this.DepositSummary = value;
            }
        }


        /// <summary>
        /// Only builds the object and leaves DepositSummary unchanged. For example,
        /// DepositSummaryAdd(1000000, 0, 672628.88) gives Beginning 1000000, Topup 0 and Balance
        /// 672628.88, but the result must still be assigned to DepositSummaryConverter to be kept
        /// on the order.
        /// </summary>
        public DepositSummary DepositSummaryAdd(decimal begin, decimal topup, decimal balance)
        {
            return new DepositSummary()
            {
                Beginning = begin,
                Topup = topup,
                Balance = balance
            };
        }

        
        [DataMember(Name = "combine_online_orders"), JsonProperty("combine_online_orders")]
        public CombineOnlineOrders CombineOnlineOrders { get; set; }


        
        [DataMember(Name = "referral_id"), JsonProperty("referral_id")]
        public long ReferralId { get; set; }

        
        [DataMember(Name = "referral_name"), JsonProperty("referral_name")]
        public string ReferralName { get; set; }


    }
    /// <summary>
    /// Links one self-order number to another under combine_self_order_no. Both values are plain
    /// strings, with no check made here.
    /// </summary>
    public class CombineOnlineOrders
    {
        [DataMember(Name = "combine_self_order_no"), JsonProperty("combine_self_order_no")]
        public string CombineSelfOrderNo { get; set; }
        
        [DataMember(Name = "self_order_no"), JsonProperty("self_order_no")]
        public string SelfOrderNo { get; set; }
    }

    public class DepositSummary
    {
        
        [DataMember(Name = "beginning"), JsonProperty("beginning")]
        public decimal Beginning { get; set; }

        
        [DataMember(Name = "topup"), JsonProperty("topup")]
        public decimal Topup { get; set; }

        
        [DataMember(Name = "balance"), JsonProperty("balance")]
        public decimal Balance { get; set; }
    }

    public class GosendShippingLog
    {
        [DataMember(Name = "gosend"), JsonProperty("gosend")]
        public Gosend Gosend { get; set; }
    }

    public class Gosend
    {
        [DataMember(Name = "can_booking"), JsonProperty("can_booking")]
        public bool CanBooking { get; set; }
        
        [DataMember(Name = "detail"), JsonProperty("detail")]
        public GosendDetail Detail { get; set; }
    }

    /// <summary>
    /// Current state of one courier booking. Each f-prefixed ETA key is a separate string next to
    /// its raw counterpart, and nothing here converts between them.
    /// </summary>
    public class GosendDetail
    {
        [DataMember(Name = "id"), JsonProperty("id")]
        public long Id { get; set; }
        
        [DataMember(Name = "order_no"), JsonProperty("order_no")]
        public string OrderNo { get; set; }
        
        [DataMember(Name = "status"), JsonProperty("status")]
        public string Status { get; set; }
        
        [DataMember(Name = "status_desc"), JsonProperty("status_desc")]
        public string StatusDesc { get; set; }
        
        [DataMember(Name = "booking_type"), JsonProperty("booking_type")]
        public string BookingType { get; set; }
        
        [DataMember(Name = "cancelled_by"), JsonProperty("cancelled_by")]
        public string CancelledBy { get; set; }
        
        [DataMember(Name = "pickup_eta_start"), JsonProperty("pickup_eta_start")]
        public string PickupEtaStart { get; set; }
        
        [DataMember(Name = "pickup_eta_end"), JsonProperty("pickup_eta_end")]
        public string PickupEtaEnd { get; set; }
        
        [DataMember(Name = "fpickup_eta_start"), JsonProperty("fpickup_eta_start")]
        public string FpickupEtaStart { get; set; }
        
        [DataMember(Name = "fpickup_eta_end"), JsonProperty("fpickup_eta_end")]
        public string FpickupEtaEnd { get; set; }
        
        [DataMember(Name = "delivery_eta_start"), JsonProperty("delivery_eta_start")]
        public string DeliveryEtaStart { get; set; }
        
        [DataMember(Name = "delivery_eta_end"), JsonProperty("delivery_eta_end")]
        public string DeliveryEtaEnd { get; set; }
        
        [DataMember(Name = "fdelivery_eta_start"), JsonProperty("fdelivery_eta_start")]
        public string FdeliveryEtaStart { get; set; }
        
        [DataMember(Name = "fdelivery_eta_end"), JsonProperty("fdelivery_eta_end")]
        public string FdeliveryEtaEnd { get; set; }


        
        [DataMember(Name = "driver_phone"), JsonProperty("driver_phone")]
        public string DriverPhone { get; set; }
        
        [DataMember(Name = "driver_phone2"), JsonProperty("driver_phone2")]
        public string DriverPhone2 { get; set; }
        
        [DataMember(Name = "driver_phone3"), JsonProperty("driver_phone3")]
        public string DriverPhone3 { get; set; }

        
        /// <summary>
        /// DriverName defaults to an empty string and Price to "0". These defaults stay when the
        /// key is absent from the JSON, but an explicit null still overwrites them.
        /// </summary>
        [DataMember(Name = "driver_name"), JsonProperty("driver_name")]
        public string DriverName { get; set; } = "";
        
        [DataMember(Name = "receiver_name"), JsonProperty("receiver_name")]
        public string ReceiverName { get; set; }
        
        [DataMember(Name = "destination_type"), JsonProperty("destination_type")]
        public string DestinationType { get; set; }
        
        [DataMember(Name = "driver_photo_url"), JsonProperty("driver_photo_url")]
        public string DriverPhotoUrl { get; set; }

        
        [DataMember(Name = "live_tracking_url"), JsonProperty("live_tracking_url")]
        public string liveTrackingUrl { get; set; }

        
        [DataMember(Name = "cancellation_reason"), JsonProperty("cancellation_reason")]
        public string CancellationReason { get; set; }

        
        /// <summary>
        /// Price is kept as text, so any arithmetic on it needs a parse by the caller.
        /// </summary>
        [DataMember(Name = "price"), JsonProperty("price")]
        public string Price { get; set; } = "0";
         
        [DataMember(Name = "total_distance_in_kms"), JsonProperty("total_distance_in_kms")]
        public string TotalDistanceInKms { get; set; }

        /// <summary>
        /// Status history of this booking, one GoSendLog per entry.
        /// </summary>
        [DataMember(Name = "logs"), JsonProperty("logs")]
        public List<GoSendLog> Logs { get; set; }
    }

    public class GoSendLog
    {
        [DataMember(Name = "gosend_booking_id"), JsonProperty("gosend_booking_id")]
        public long gosendBookingId { get; set; }

        [DataMember(Name = "status"), JsonProperty("status")]
        public string status { get; set; }

        [DataMember(Name = "fstatus"), JsonProperty("fstatus")]
        public string fstatus { get; set; }

        [DataMember(Name = "booking_id"), JsonProperty("booking_id")]
        public string bookingId { get; set; }

        /// <summary>
        /// Newtonsoft reads and writes this property under fevent_date, the name given by
        /// JsonProperty.
        /// </summary>
        [DataMember(Name = "event_date"), JsonProperty("fevent_date")]
        public string FeventDate { get; set; }

        // database
        [DataMember(Name = "event_date_time"), JsonProperty("event_date_time")]
        public string EventDateTime { get; set; }

        // formatn for display
        [DataMember(Name = "fevent_date_time"), JsonProperty("fevent_date_time")]
        public string FeventDateTime { get; set; }

        [DataMember(Name = "pickup_eta_start"), JsonProperty("pickup_eta_start")]
        public string PickupEtaStart { get; set; }

        [DataMember(Name = "pickup_eta_end"), JsonProperty("pickup_eta_end")]
        public string PickupEtaEnd { get; set; }

        [DataMember(Name = "fpickup_eta_start"), JsonProperty("fpickup_eta_start")]
        public string FpickupEtaStart { get; set; }

        [DataMember(Name = "fpickup_eta_end"), JsonProperty("fpickup_eta_end")]
        public string FpickupEtaEnd { get; set; }

        [DataMember(Name = "delivery_eta_start"), JsonProperty("delivery_eta_start")]
        public string DeliveryEtaStart { get; set; }

        [DataMember(Name = "delivery_eta_end"), JsonProperty("delivery_eta_end")]
        public string DeliveryEtaEnd { get; set; }

        [DataMember(Name = "fdelivery_eta_start"), JsonProperty("fdelivery_eta_start")]
        public string FdeliveryEtaStart { get; set; }

        [DataMember(Name = "fdelivery_eta_end"), JsonProperty("fdelivery_eta_end")]
        public string FdeliveryEtaEnd { get; set; }

        [DataMember(Name = "receiver_name"), JsonProperty("receiver_name")]
        public string ReceiverName { get; set; }

        [DataMember(Name = "cancelled_by"), JsonProperty("cancelled_by")]
        public string CancelledBy { get; set; }

        [DataMember(Name = "cancellation_reason"), JsonProperty("cancellation_reason")]
        public string CancellationReason { get; set; }
    }

    /// <summary>
    /// Collection details of an order. The three date keys bind straight to private fields through
    /// JsonProperty, so values read from JSON skip the setters. Such values go through
    /// Helper.Utility.ValidDatetime only when read through the public properties.
    /// </summary>
    public class CollectionInfo
    {
        
        [DataMember(Name = "received_from"), JsonProperty("received_from")]
        public string ReceivedFrom { get; set; }
        
        [DataMember(Name = "received_date"), JsonProperty("received_date")]
        private string received_date;

        /// <summary>
        /// Both the getter and the setter run ValidDatetime, so a value assigned in code is checked
        /// when stored and again when read.
        /// </summary>
        public string ReceivedDate
        {
            get
            {
                return Helper.Utility.ValidDatetime(received_date);
            }
            set
            {
                received_date = Helper.Utility.ValidDatetime(value);
            }
        }


        
        /// <summary>
        /// Same pattern as received_date; code reaches this field only through CompletedDate.
        /// </summary>
        [DataMember(Name = "completed_date"), JsonProperty("completed_date")]
        private string completed_date;
        
        [DataMember(Name = "collected_by"), JsonProperty("collected_by")]
        public string CollectedBy { get; set; }

        
        /// <summary>
        /// Same pattern again; code reaches this field only through CollectedDate.
        /// </summary>
        [DataMember(Name = "collected_date"), JsonProperty("collected_date")]
        private string collected_date;




        public string CompletedDate
        {
            get
            {
                return Helper.Utility.ValidDatetime(completed_date);
            }
            set
            {
                completed_date = Helper.Utility.ValidDatetime(value);
            }

        }
        public string CollectedDate
        {
            get
            {
                return Helper.Utility.ValidDatetime(collected_date);
            }
            set
            {
                collected_date = Helper.Utility.ValidDatetime(value);
            }

        }

        
        [DataMember(Name = "notes"), JsonProperty("notes")]
        public string Notes { get; set; }

        
        [DataMember(Name = "collection_status_id"), JsonProperty("collection_status_id")]
        public string CollectionStatusId { get; set; }

        
        [DataMember(Name = "collection_status_name"), JsonProperty("collection_status_name")]
        public string CollectionStatusName { get; set; }
    }
}
