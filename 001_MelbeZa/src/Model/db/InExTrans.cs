/*
 * Represents one income or expense transaction tied to a store, station, cashier and shift
 * balance, with snake_case JSON keys declared through DataContract and JsonProperty. It also
 * exposes read-only display values for a UI: formatted time and amount, hex colour strings, icon
 * paths and quoted notes. The Extra JSON string is parsed lazily, both for a budgeting type id and
 * for a list of attachments. FImageSource chooses between the type icon, the first attachment URL
 * and a PDF icon, and FImageIconVis derives from that choice. None of these derived properties
 * caches anything, so every read parses Extra again.
 */
using Newtonsoft.Json;
using MelbeZa.Data;
using MelbeZa.Helper;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Windows;

namespace MelbeZa.Model.db
{
    [DataContract]
    public class InExTrans
    {
        [DataMember(Name = "id")]
        [JsonProperty("id")]
        public String Id { get; set; }

        [DataMember(Name = "db_id")]
        [JsonProperty("db_id")]
        public long DbId { get; set; }

        [DataMember(Name = "shift_balance_id")]
        [JsonProperty("shift_balance_id")]
        public string ShiftBalanceId { get; set; }

        [DataMember(Name = "store_id")]
        [JsonProperty("store_id")]
        public long StoreId { get; set; }

        [DataMember(Name = "station")]
        [JsonProperty("station")]
        public string Station { get; set; }

        [DataMember(Name = "cashier_id")]
        [JsonProperty("cashier_id")]
        public long CashierId { get; set; }

        [DataMember(Name = "cashier_name")]
        [JsonProperty("cashier_name")]
        public string CashierName { get; set; }

        [DataMember(Name = "trans_date")]
        [JsonProperty("trans_date")]
        public DateTime TransDate { get; set; }

        [DataMember(Name = "trans_time")]
        [JsonProperty("trans_time")]
        public DateTime TransTime { get; set; }

        public string FTransTime
        {
            // Gives the abbreviated day name, two-digit day, abbreviated month name, four-digit
            // year and 24-hour time. Day and month names follow the current culture.
            get { return TransTime.ToString("ddd, dd MMM yyyy HH:mm"); }
        }

        [DataMember(Name = "trans_type_id")]
        [JsonProperty("trans_type_id")]
        public long TransTypeId { get; set; }

        [DataMember(Name = "trans_type_type")]
        [JsonProperty("trans_type_type")]
        public string TransTypeType { get; set; }

        [DataMember(Name = "trans_type_name")]
        [JsonProperty("trans_type_name")]
        public string TransTypeName { get; set; }

        [DataMember(Name = "currency_id")]
        [JsonProperty("currency_id")]
        public string CurrencyId { get; set; }

        [DataMember(Name = "currency_symbol")]
        [JsonProperty("currency_symbol")]
        public string CurrencySymbol { get; set; }

        [DataMember(Name = "amount")]
        [JsonProperty("amount")]
        public decimal Amount { get; set; }

        public string FAmount
        {
            get { return NumberFormat.ToString(Amount); }
        }
        [DataMember(Name = "has_shift_balance")]
        [JsonProperty("has_shift_balance")]
        public bool HasShiftBalance { get; set; }

        [DataMember(Name = "deleted")]
        [JsonProperty("deleted")]
        public bool Deleted { get; set; }

        [DataMember(Name = "posted")]
        [JsonProperty("posted")]
        public bool Posted { get; set; }

        [DataMember(Name = "posted_at")]
        [JsonProperty("posted_at")]
        public DateTime PostedAt { get; set; }

        public string PostedColor
        {
            // Posted rows share the same colour that FAmountColor uses for type "I", and unposted
            // rows get a second colour.
            get
            {
                if (Posted)
                    return "#212121";
                else
                    return "#F57C00";
            }
        }

        public string FAmountColor
        {
            get
            {
                // The comparison is exact and case-sensitive, so only "I" gets the first colour,
                // and "i" or any other value gets the second. TransTypeType must be non-null here.
                if (TransTypeType.Equals("I"))
                    return "#212121";
                else
                    return "#D32F2F";
            }
        }

        /// <summary>
        /// Defaults to empty so freshly constructed objects never hold null. A JSON null can still
        /// overwrite this during deserialization.
        /// </summary>
        [DataMember(Name = "trans_no")]
        [JsonProperty("trans_no")]
        public string TransNo { get; set; } = "";

        [DataMember(Name = "trans_source")]
        [JsonProperty("trans_source")]
        public string TransSource { get; set; } = "";

        [DataMember(Name = "notes")]
        [JsonProperty("notes")]
        public string Notes { get; set; } = "";

        public string PDFImageIcon
        {
            get { return "Images/ic_filepdf.png"; }
        }

        public string FImageIcon
        {
            get {
                 
                // Uses the same exact "I" test as FAmountColor, so the icon and the amount colour
                // always agree.
                if (TransTypeType.Equals("I"))
                    return "Images/ic_cashin.png";
                else
                    return "Images/ic_cashout.png";
            }
        }

        public bool FImageIconVis
        {
            // Both type icons contain "ic_c", so the flag is false while no attachment exists. The
            // PDF icon path does not contain "ic_c", so a PDF attachment makes it true, as does
            // any attachment URL without that text.
            get { return !FImageSource.Contains("ic_c"); }
        }

        [DataMember(Name = "extra")]
        [JsonProperty("extra")]
        public string Extra { get; set; } = "";
        /// <summary>
        /// The null-conditional returns null when Extra deserializes to nothing.
        /// </summary>
        public string FranchisorBudgetingTypeId { get => ExtraDeserialize?.FranchisorBudgetingTypeId; }

        public InExTransExtra ExtraDeserialize
        {
            // Parses Extra on every access and returns a new object, so edits to it are never
            // written back into Extra.
            get { return JsonConvert.DeserializeObject<InExTransExtra>(Extra); }
        }

        public bool VNotes { get => Utility.ValidString(Notes); }

        public string FNotes
        {
            get
            {
                if (!VNotes)
                    return null;
                // Wraps valid notes in double quotes, so notes of late fee become "late fee" with
                // the quote marks included.
                return $"\"{Notes}\"";
            }
        }

        public List<FileUploadDTO> FLsImageSourde
        {
            get
            {
                List<FileUploadDTO> result = new List<FileUploadDTO>();
                // A plain substring test, so the word attachment appearing anywhere in Extra, even
                // inside a value, leads into the parse below.
                if (Extra.Contains("attachment"))
                {
                    dynamic extraObj = JsonConvert.DeserializeObject(Extra);
                    // Serializing the dynamic attachment token back to text and then deserializing
                    // it converts the untyped JSON into a typed FileUploadDTO list.
                    result = JsonConvert.DeserializeObject<List<FileUploadDTO>>(JsonConvert.SerializeObject(extraObj["attachment"]));
                }
                return result;
            }
        }

        /// <summary>
        /// FLsImageSourde is evaluated twice here, so Extra is parsed again for each evaluation.
        /// </summary>
        public string FImageSource
        {
            get
            {
                string imageSource = FImageIcon;
                if (FLsImageSourde?.Count > 0)
                {
                    imageSource = FLsImageSourde[0].url;
                    // A case-sensitive substring match anywhere in the URL, so a URL ending in
                    // /receipt.pdf shows the PDF icon, while one ending in .PDF shows the URL
                    // itself.
                    if (imageSource.Contains(".pdf"))
                    {
                        imageSource = PDFImageIcon;
                    }
                }
                return imageSource;
            }
        }

        [DataMember(Name = "created_at")]
        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; } = DateTime.Now;

        [DataMember(Name = "updated_at")]
        [JsonProperty("updated_at")]
        public DateTime UpdatedAt { get; set; }

        [DataMember(Name = "uid")]
        [JsonProperty("uid")]
        public long Uid { get; set; }

        [DataMember(Name = "device_id")]
        [JsonProperty("device_id")]
        public string DeviceId { get; set;  }

        [DataMember(Name = "token")]
        [JsonProperty("token")]
        public string Token { get; set; }
    }
}
