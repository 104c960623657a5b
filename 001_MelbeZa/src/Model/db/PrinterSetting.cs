using Dapper;
using MelbeZa.Data;
using Newtonsoft.Json;
using System;
using System.Data.SQLite;
using System.Linq;
using System.Runtime.Serialization;

namespace MelbeZa.Model.db
{
    /// <summary>
    /// A printer of the till. PrinterDriverType "OPOS" prints through POS for .NET, anything else
    /// through a Windows queue named by PrinterDestination. Tags in Name such as "[CHN]" switch
    /// printing features. The Get*Cols methods split NumberCols into the receipt's columns.
    /// </summary>
    public class PrinterSetting
    {
        [DataMember(Name = "id")]
        [JsonProperty("id")]
        public long Id { get; set; }

        [DataMember(Name = "store_id")]
        [JsonProperty("store_id")]
        public long StoreId { get; set; }

        [DataMember(Name = "name")]
        [JsonProperty("name")]
        public string Name { get; set; }

        [DataMember(Name = "printer_driver_type")]
        [JsonProperty("printer_driver_type")]
        public string PrinterDriverType { get; set; }

        [DataMember(Name = "printer_destination")]
        [JsonProperty("printer_destination")]
        public string PrinterDestination { get; set; }

        [DataMember(Name = "cash_drawer_destination")]
        [JsonProperty("cash_drawer_destination")]
        public string CashDrawerDestination { get; set; }

        [DataMember(Name = "line_display_destination")]
        [JsonProperty("line_display_destination")]
        public string LineDisplayDestination { get; set; }

        [DataMember(Name = "with_logo")]
        [JsonProperty("with_logo")]
        public bool WithLogo { get; set; }

        [DataMember(Name = "number_cols")]
        [JsonProperty("number_cols")]
        public int NumberCols { get; set; }

        [DataMember(Name = "print_copies")]
        [JsonProperty("print_copies")]
        public int PrintCopies { get; set; }

        [DataMember(Name = "for_cashier")]
        [JsonProperty("for_cashier")]
        public bool ForCashier { get; set; }

        [DataMember(Name = "auto_print")]
        [JsonProperty("auto_print")]
        public bool AutoPrint { get; set; }

        [DataMember(Name = "activated")]
        [JsonProperty("activated")]
        public bool Activated { get; set; }

        [DataMember(Name = "no_format")]
        [JsonProperty("no_format")]
        public bool NoFormat { get; set; }

        /// <summary>
        /// Comma list of the product group ids whose items this printer gets in the kitchen.
        /// </summary>
        [DataMember(Name = "valid_product_group_ids")]
        [JsonProperty("valid_product_group_ids")]
        public string ValidProductGroupIds { get; set; }

        [DataMember(Name = "extra")]
        [JsonProperty("extra")]
        public string Extra { get; set; }

        [DataMember(Name = "created_at")]
        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; } = DateTime.Now;

        /// <summary>
        /// "destination | driver type", as the settings form lists the printers.
        /// </summary>
        [JsonIgnore]
        public string PrinterDestinationAndType { get; set; }

        [JsonIgnore]
        public bool IsSelected { get; set; }

        [JsonIgnore]
        public bool IsRestoMode { get; set; }

        /// <summary>
        /// True for a label printer, whose name carries a "[LBL" tag, as PrinterSpool reads it.
        /// </summary>
        [JsonIgnore]
        public bool IsLabelPrinter { get { return Name != null && Name.Contains("[LBL"); } }

        private PrinterSettingExtra ExtraDeserialize
        {
            get
            {
                if (Extra == null || Extra.Length == 0)
                    return new PrinterSettingExtra();
                return JsonConvert.DeserializeObject<PrinterSettingExtra>(Extra);
            }
        }

        /// <summary>
        /// The longest item name printed on one line; NumberCols when none was saved.
        /// </summary>
        public int GetMaxLength()
        {
            var maxLength = ExtraDeserialize.MaxLength;
            return maxLength > 0 ? maxLength : NumberCols;
        }

        /// <summary>
        /// Keeps the value in Extra; it is stored with the next save of the setting.
        /// </summary>
        public void SaveMaxLength(int maxLength)
        {
            var extra = ExtraDeserialize;
            extra.MaxLength = maxLength;
            Extra = JsonConvert.SerializeObject(extra);
        }

        // A receipt line of NumberCols characters, split in columns that add up to it.
        public int GetReceiptHeaderLeftCols() { return NumberCols / 2; }
        public int GetReceiptHeaderRightCols() { return NumberCols - GetReceiptHeaderLeftCols(); }
        public int GetReceiptSummaryLabelCols() { return NumberCols / 2 + 2; }
        public int GetReceiptSummaryAmountCols() { return NumberCols - GetReceiptSummaryLabelCols(); }
        public int GetReceiptItemPriceCols() { return NumberCols * 3 / 8; }
        public int GetReceiptItemQtyCols() { return NumberCols / 4; }
        public int GetReceiptItemAmountCols() { return NumberCols - GetReceiptItemPriceCols() - GetReceiptItemQtyCols(); }
        // The quantity and amount columns taken together, for a line with no price.
        public int GetReceiptItemQtyAmountCols() { return GetReceiptItemQtyCols() + GetReceiptItemAmountCols(); }
        public int GetReceiptCompactQtyCols() { return NumberCols / 8; }
        public int GetReceiptCompactAmountCols() { return NumberCols * 3 / 8; }
        public int GetReceiptCompactItemCols() { return NumberCols - GetReceiptCompactQtyCols() - GetReceiptCompactAmountCols(); }
    }

    /// <summary>
    /// JSON kept in PrinterSetting.Extra: the label queue number of the day (QueueDate is
    /// yyyyMMdd) and the saved item name length.
    /// </summary>
    public class PrinterSettingExtra
    {
        [DataMember(Name = "queue_date")]
        [JsonProperty("queue_date")]
        public string QueueDate { get; set; }

        [DataMember(Name = "queue_seq")]
        [JsonProperty("queue_seq")]
        public int QueueSeq { get; set; }

        [DataMember(Name = "max_length")]
        [JsonProperty("max_length")]
        public int MaxLength { get; set; }
    }

    public static class PrinterSettingExtensions
    {
        /// <summary>
        /// Id is left to AUTOINCREMENT; the new row's id is returned.
        /// </summary>
        public static long Save(this PrinterSetting printerSetting, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                INSERT INTO PrinterSetting (StoreId, Name, PrinterDriverType, PrinterDestination, CashDrawerDestination, LineDisplayDestination, WithLogo, NumberCols, PrintCopies, ForCashier, AutoPrint, Activated, NoFormat, ValidProductGroupIds, Extra)
                VALUES (@StoreId, @Name, @PrinterDriverType, @PrinterDestination, @CashDrawerDestination, @LineDisplayDestination, @WithLogo, @NumberCols, @PrintCopies, @ForCashier, @AutoPrint, @Activated, @NoFormat, @ValidProductGroupIds, @Extra)", printerSetting);

            return connection.LastInsertRowId;
        }

        public static bool ExistsInDb(this PrinterSetting printerSetting, SQLiteConnection connection)
        {
            return (int)connection.Query("SELECT COUNT(1) as 'Count' FROM PrinterSetting WHERE Id = @Id", new { printerSetting.Id }).First().Count > 0;
        }

        public static void Update(this PrinterSetting printerSetting, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                UPDATE PrinterSetting
                SET StoreId = @StoreId, Name = @Name, PrinterDriverType = @PrinterDriverType, PrinterDestination = @PrinterDestination, CashDrawerDestination = @CashDrawerDestination, LineDisplayDestination = @LineDisplayDestination, WithLogo = @WithLogo, NumberCols = @NumberCols, PrintCopies = @PrintCopies, ForCashier = @ForCashier, AutoPrint = @AutoPrint, Activated = @Activated, NoFormat = @NoFormat, ValidProductGroupIds = @ValidProductGroupIds, Extra = @Extra
                WHERE Id = @Id", printerSetting);
        }

        public static void UpdateExtra(this PrinterSetting printerSetting, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery("UPDATE PrinterSetting SET Extra = @Extra WHERE Id = @Id", printerSetting);
        }

        public static void Delete(this PrinterSetting printerSetting, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery("DELETE FROM PrinterSetting WHERE Id = @Id", printerSetting);
        }
    }
}
