/*
 * Display row for one order line or a summary line, holding preformatted text fields, flags and
 * the source SalesOrderItem. Rows whose OrderItem is null count as summary rows.
 */
using MelbeZa.Model.db;
using System;

namespace MelbeZa.Model
{
    public class OrderItemDTO
    {
        public long Id { get; set; }
        public String ItemName { get; set; }
        public String FQty { get; set; }
        public String FPrice { get; set; }

        public String FAddOnPrice { get; set; }
        public String FDiscount { get; set; }
        public String FAmount { get; set; }
        public String Additional { get; set; }
        public String FontColor { get; set; } = "#000000";
        public bool HasDiscount { get; set; } = false;
        public bool IsTax { get; set; } = false;
        public bool IsServiceCharge { get; set; } = false;
        public bool IsSelected { get; set; } = false;
        public SalesOrderItem OrderItem { get; set; }

        public String No { get; set; }
        public bool IsViewNumber { get; set; } = false;


        /// <summary>
        /// IsError reflects only UomError, which is true whenever UomMessage is non-empty; the
        /// default "" keeps new rows free of errors.
        /// </summary>
        public bool IsError
        {
            get
            {
                return UomError;
            }
        }

        public bool UomError
        {
            get
            {
                return !String.IsNullOrEmpty(UomMessage);
            }
        }

        public String UomMessage { get; set; } = "";

        public bool IsSummary
        {
            get
            {
                return OrderItem == null;
            }
        }

        /// <summary>
        /// This is always the negation of IsSummary, so both states can be bound directly.
        /// </summary>
        public bool IsNotSummary
        {
            get
            {
                return OrderItem != null;
            }
        }

        public bool UomDebugView { get; set;}

        /// <summary>
        /// Any non-null FAddOnPrice counts here, even an empty string, whereas HasAdditional also
        /// requires non-empty text.
        /// </summary>
        public bool HasAddOnPrice
        {
            get
            {
                return FAddOnPrice != null;
            }
        }

        public bool HasAdditional
        {
            get
            {
                return Additional != null && Additional.Length > 0;
            }
        }
    }
}
