/*
 * Holds one store's local settings as a plain object: string sync times for each kind of synced
 * data, last document numbers, display and local server addresses, and waiter mode. The StoreInfo
 * extension methods read it as their parameter source, one column or pair per update. The
 * read-only inverse properties at the end are computed from the flags and have no storage of their
 * own.
 */
using System;
using System.Runtime.Serialization;

namespace MelbeZa.Model.db
{
    [DataContract]
    public class StoreInfo
    {
        /// <summary>
        /// The key that every UPDATE and DELETE in the extension methods matches on.
        /// </summary>
        public Int64 Id { get; set; }

        /// <summary>
        /// Sync times are kept as strings; nothing here parses or checks their format.
        /// </summary>
        public String CustomerTypeSyncTime { get; set; }

        public String CustomerSyncTime { get; set; }

        public String PaymentModeSyncTime { get; set; }

        public String InexTransTypeSyncTime { get; set; }

        public String DiscountVoucherSyncTime { get; set; }

        public String ProductSyncTime { get; set; }

        public String ProductGroupSyncTime { get; set; }

        public String ProductComboSyncTime { get; set; }

        public String ProductStockSyncTime { get; set; }

        public String ProductVariantStockSyncTime { get; set; }

        public String RestoLayoutSyncTime { get; set; }

        public String CountrySyncTime { get; set; }

        public String StateSyncTime { get; set; }

        public String CitySyncTime { get; set; }

        public String SubdistrictSyncTime { get; set; }

        /// <summary>
        /// Stored as given by UpdateLastOrderNo; together with LastReturnNo it is one of the two
        /// counters those methods persist.
        /// </summary>
        public Int64 LastOrderNo { get; set; }

        public Int64 LastReturnNo { get; set; }

        public Int64 LastCashInNo { get; set; }

        public Int64 LastCashOutNo { get; set; }

        public Boolean WaiterMode { get; set; }

        /// <summary>
        /// Each display and server endpoint has an address, a path and an activation flag; the
        /// update methods write only the address and flag.
        /// </summary>
        public String CustomerDisplayIP { get; set; }

        public String CustomerDisplayPath { get; set; }

        public Boolean CustomerDisplayActivated { get; set; }

        public String KitchenDisplayIP { get; set; }

        public String KitchenDisplayPath { get; set; }

        public Boolean KitchenDisplayActivated { get; set; }

        public String LocalServerIP { get; set; }

        public String LocalServerPath { get; set; }

        public Boolean LocalServerActivated { get; set; }

        /// <summary>
        /// Computed from LocalServerActivated, so it can never disagree with it and is never saved
        /// by itself.
        /// </summary>
        public Boolean LocalServerDeactivated
        {
            get
            {
                return !this.LocalServerActivated;
            }
        }

        /// <summary>
        /// Computed as the negation of WaiterMode.
        /// </summary>
        public Boolean NotWaiterMode
        {
            get
            {
                return !this.WaiterMode;
            }
        }

        /// <summary>
        /// Computed as the negation of CustomerDisplayActivated.
        /// </summary>
        public Boolean CustomerDisplayDeactivated
        {
            get
            {
                return !this.CustomerDisplayActivated;
            }
        }
    }
}
