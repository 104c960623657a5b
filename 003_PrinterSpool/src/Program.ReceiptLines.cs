/*
 * Lays out a sales receipt as an ordered array of LineStr rows, each a fixed-width text line with
 * an alignment and an optional font, sized to the order's NumberCols. Small helpers centre text
 * and draw dashed rules. PrintReceiptDataArr walks the SalesOrder from banners and shop header
 * through sale info, items, totals, payments, shipping, points and footer, appending rows to one
 * list. Two-column rows pad a label on the right and a value on the left, each to half the width.
 * One font variable is switched between regular and bold Consolas as sections change, and tags
 * inside PrinterName turn some rows on or off.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using System.Net.Sockets;
using System.Drawing;
using Microsoft.PointOfService;
using log4net;
using log4net.Config;
using System.Drawing.Imaging;
using PrinterSpool.Properties;
using Newtonsoft.Json;

namespace PrinterSpool
{
    partial class Program
    {
        /// <summary>
        /// Returns how many spaces to put before s so it sits in the middle of numberCols columns,
        /// rounding down. For example, "ABC" in 10 columns gives (10 - 3) / 2 = 3.
        /// </summary>
        public static int leftCentre(String s, int numberCols)
        {
            // Text that fills or exceeds the width gets no offset, so the result is never
            // negative.
            if (s.Length >= numberCols) return 0;
            return (numberCols - s.Length) / 2;
        }

        /// <summary>
        /// Pads l with the same number of spaces on both sides. An odd leftover space is dropped,
        /// so "TOTAL" in 32 columns becomes 13 + 5 + 13 = 31 characters.
        /// </summary>
        public static String CreateCenteredString(String l, int MaxCharPerLine)
        {
            var s_temp = l.Length;
            int c = (MaxCharPerLine - s_temp) / 2;
            // Text longer than the width gives a negative gap. Clamping it to 0 keeps PadLeft from
            // throwing and returns the text unpadded and uncut, wider than the line.
            if (c < 0){
                c = 0;
            }

            String leftPadding = "".PadLeft(c);
            String rightPadding = "".PadRight(c);

            return String.Format("{0}{1}{2}", leftPadding, l, rightPadding);
        }

        /// <summary>
        /// Builds a dashed rule exactly NumberCols characters wide, used between receipt sections.
        /// A width of 0 gives an empty row, and a negative width makes PadLeft throw.
        /// </summary>
        public static String PrintLine(int NumberCols)
        {
            return "".PadLeft(NumberCols, '-');
        }

        /// <summary>
        /// Builds the receipt as a list of LineStr rows, top to bottom. If anything throws, it is
        /// rethrown, so the receipt fails with that error instead of being cut short.
        /// </summary>
        public static LineStr[] PrintReceiptDataArr(SalesOrder salesOrder, bool isCheckOrder, bool isReprint)
        {
            // Rows are appended strictly in print order, so the returned array is the receipt from
            // top to bottom. Moving an Add call moves that row on paper.
            List<LineStr> lineArr = new List<LineStr>();
            var shipping_addr = "";

            // Every row is sized from this width. Half-width columns use numberCols / 2, so an odd
            // width such as 33 gives two 16-character halves and one spare column. Labels or
            // values longer than a half are not cut, so those rows run past numberCols.
            var numberCols = salesOrder.NumberCols;
            

            // This single variable is reassigned between regular and bold Consolas 8 as sections
            // change. Each LineStr takes the font it holds at the moment the row is added, so a
            // row's weight depends on where it sits in this sequence. Rows built with null carry
            // no font.
            System.Drawing.Font font_print_size = new System.Drawing.Font("Consolas", 8, FontStyle.Regular);
            try
            {
                // PrinterName must be non-null, since Contains is called on it here. The later tag
                // checks ([HT], [HLP], [-T3], [T3]) read the same value.
                bool isIDR = salesOrder.PrinterName.Contains("[IDR]");

                // The order's Extra JSON is parsed once. A null result is allowed and is tested
                // before use in the tax step.
                var extra = JsonConvert.DeserializeObject<SalesOrderExtra>(salesOrder.Extra);

                HorizontalAlignment TextAlignHeader = HorizontalAlignment.Left;

                // A voided order (Status "X") gets the voided banner as the very first row, above
                // any check-order or reprint banner.
                if (salesOrder.Status != null && salesOrder.Status.Equals("X"))
                {
                    lineArr.Add(new LineStr(CreateCenteredString(Resources.voided, numberCols), TextAlignHeader, font_print_size));
                }

                // A check order is marked as not a receipt. Later it also omits the shop header
                // and shows order time and server instead of sale time and cashier.
                if (isCheckOrder)
                {
                    lineArr.Add(new LineStr(CreateCenteredString(Resources.not_receipt, numberCols), TextAlignHeader, font_print_size));
                    lineArr.Add(new LineStr("", HorizontalAlignment.Left, null));
                }

                if (isReprint)
                {
                    lineArr.Add(new LineStr(CreateCenteredString("(REPRINT)", numberCols), TextAlignHeader, font_print_size));
                    lineArr.Add(new LineStr("", HorizontalAlignment.Left, null));
                }

                // The shop header is split on newline characters, and each piece becomes one or
                // two centred rows.
                if (!isCheckOrder && salesOrder.ReceiptHeader != null && salesOrder.ReceiptHeader.Length > 0)
                {
                    var rheader = salesOrder.ReceiptHeader.Split(new[] { "\n" }, StringSplitOptions.None);

                    foreach (var rh in rheader)
                    {
                        // A header line wider than the paper is cut into two centred rows of at
                        // most numberCols characters each, and anything beyond twice the width is
                        // dropped. With 32 columns, a 70-character line prints characters 0-31 and
                        // 32-63, and the last 6 are lost.
                        if (rh.Length > numberCols)
                        {
                            string line1 = rh.Substring(0, Math.Min(numberCols, rh.Length));
                            lineArr.Add(new LineStr(CreateCenteredString(line1, numberCols), TextAlignHeader, font_print_size));

                            string line2 = rh.Length > numberCols ? rh.Substring(numberCols, Math.Min(numberCols, rh.Length - numberCols)) : "";
                            lineArr.Add(new LineStr(CreateCenteredString(line2, numberCols), TextAlignHeader, font_print_size));
                        }
                        else
                        {
                            lineArr.Add(new LineStr(CreateCenteredString(rh, numberCols), TextAlignHeader, font_print_size));
                        }
                    }

                    // A blank row separates the header from the sale info. It is added only when a
                    // header was printed.
                    lineArr.Add(new LineStr("", HorizontalAlignment.Left, null));
                }

                // Sales Info
                font_print_size = new System.Drawing.Font("Consolas", 8, FontStyle.Regular);
                if (isCheckOrder)
                {
                    // Two-column row: the first label is padded right to half the width and the
                    // second is padded left to half. With 42 columns, each half is 21 characters.
                    lineArr.Add(new LineStr(Resources.order_time.PadRight(numberCols/2) + Resources.served_by.PadLeft(numberCols/2), TextAlignHeader, font_print_size));
                    // ServeByName and CashierName must not be null, or PadLeft throws and the
                    // receipt fails.
                    lineArr.Add(new LineStr(salesOrder.OrderTime.ToString("MMM dd, yyyy HH:mm").PadRight(numberCols/2) + salesOrder.ServeByName.PadLeft(numberCols/2).ToUpper(), TextAlignHeader, font_print_size));
                }
                else
                {
                    lineArr.Add(new LineStr(Resources.sale_time.PadRight(numberCols/2) + Resources.cashier.PadLeft(numberCols/2), TextAlignHeader, font_print_size));
                    // The date uses the current culture's month abbreviations. The name is
                    // upper-cased after padding, which leaves the width unchanged.
                    lineArr.Add(new LineStr(salesOrder.OrderTime.ToString("MMM dd, yyyy HH:mm").PadRight(numberCols/2) + salesOrder.CashierName.PadLeft(numberCols/2).ToUpper(), TextAlignHeader, font_print_size));
                }

                lineArr.Add(new LineStr("", HorizontalAlignment.Left, null));

                // This row needs both a positive CustomerId and a non-empty name. A name with
                // CustomerId 0 can instead appear beside the remark at the top of the item
                // section.
                if (salesOrder.CustomerId > 0 && salesOrder.CustomerName != null && salesOrder.CustomerName.Length > 0)
                {
                    lineArr.Add(new LineStr(string.Format("{0} : {1}", Resources.customer, salesOrder.CustomerName), TextAlignHeader, font_print_size));
                }

                // When guests are counted, the order number row is printed with the guest count on
                // the right, whatever HideOrderNo says. Otherwise, a remark with none of the
                // channel keywords goes on the right, and a channel remark is left for the table
                // line below.
                if (salesOrder.TotalGuest > 0)
                {
                    lineArr.Add(new LineStr(string.Format("#{0}", salesOrder.OrderNo).PadRight(numberCols / 2) + string.Format("{0} {1}", salesOrder.TotalGuest, Resources.guest).PadLeft(numberCols / 2), TextAlignHeader, font_print_size));
                }
                else
                {
                    // The keyword checks use Contains, so any remark that holds one of these words
                    // as a substring counts as a channel remark.
                    if (salesOrder.Remark != null && salesOrder.Remark.Length > 0 && !salesOrder.Remark.Contains("DINE-IN") && !salesOrder.Remark.Contains("TAKE-AWAY") && !salesOrder.Remark.Contains("DELIVERY") && !salesOrder.Remark.Contains("GOFOOD") && !salesOrder.Remark.Contains("GRABFOOD") && !salesOrder.Remark.Contains("SHOPEEFOOD") && !salesOrder.Remark.Contains("TRAVELOKA-EATS"))
                    {
                        lineArr.Add(new LineStr(string.Format("#{0}", salesOrder.OrderNo).PadRight(numberCols / 2) + salesOrder.Remark.PadLeft(numberCols / 2), TextAlignHeader, font_print_size));
                    }
                    else if (salesOrder.OrderNo != null && salesOrder.OrderNo.Length > 0 && !salesOrder.HideOrderNo)
                    {
                        // With no usable remark, the number prints alone unless HideOrderNo is
                        // set. This row carries no font.
                        lineArr.Add(new LineStr(string.Format("#{0}", salesOrder.OrderNo).PadRight(numberCols / 2), TextAlignHeader, null));
                    }

                }

                // Separator, item/amount column heads, separator: the frame above the item list.
                // It is printed even when ActiveOrderItems is null.
                lineArr.Add(new LineStr(PrintLine(numberCols), HorizontalAlignment.Left, null));
                // header
                lineArr.Add(new LineStr(Resources.item.PadRight(numberCols/2) + Resources.amount.PadLeft(numberCols/2), TextAlignHeader, font_print_size));
                lineArr.Add(new LineStr(PrintLine(numberCols), HorizontalAlignment.Left, null));

                // items
                if (salesOrder.ActiveOrderItems != null)
                {
                    font_print_size = new System.Drawing.Font("Consolas", 8, FontStyle.Bold);
                    // Because && binds tighter than ||, this is true when the remark holds a
                    // channel keyword, when TableNo is non-empty, or when WithQueue is set. The
                    // line it prints uses the bold font set just above.
                    if (salesOrder.Remark != null && salesOrder.Remark.Length > 0 && (salesOrder.Remark.Contains("DINE-IN") || salesOrder.Remark.Contains("TAKE-AWAY") || salesOrder.Remark.Contains("DELIVERY") || salesOrder.Remark.Contains("GOFOOD") || salesOrder.Remark.Contains("GRABFOOD") || salesOrder.Remark.Contains("SHOPEEFOOD") || salesOrder.Remark.Contains("TRAVELOKA-EATS")) || (salesOrder.TableNo != null && salesOrder.TableNo.Length > 0 || salesOrder.WithQueue))
                    {

                        // Picks the table/channel line. A table with a channel remark prints as
                        // "REMARK (TABLE)". A table alone prints its number. With no table but a
                        // name under CustomerId 0, it prints "Remark (Name)" uncentred and without
                        // a font. Otherwise the remark prints alone. With WithQueue set and none
                        // of these values, only the blank row follows.
                        if (salesOrder.TableNo != null && salesOrder.TableNo.Length > 0)
                        {
                            if (salesOrder.Remark != null && salesOrder.Remark.Length > 0 && (salesOrder.Remark.Contains("DINE-IN") || salesOrder.Remark.Contains("TAKE-AWAY") || salesOrder.Remark.Contains("DELIVERY") || salesOrder.Remark.Contains("GOFOOD") || salesOrder.Remark.Contains("GRABFOOD") || salesOrder.Remark.Contains("SHOPEEFOOD") || salesOrder.Remark.Contains("TRAVELOKA-EATS")))
                            {
                                lineArr.Add(new LineStr(CreateCenteredString(string.Format("{0} ({1})", salesOrder.Remark, salesOrder.TableNo), numberCols), TextAlignHeader, font_print_size));
                            }
                            else
                            {
                                lineArr.Add(new LineStr(CreateCenteredString(salesOrder.TableNo, numberCols), TextAlignHeader, font_print_size));
                            }
                        }
                        else if (salesOrder.CustomerId == 0 && salesOrder.CustomerName != null && salesOrder.CustomerName.Length > 0)
                        {
                            lineArr.Add(new LineStr(string.Format("{0} ({1})", salesOrder.Remark, salesOrder.CustomerName), TextAlignHeader, null));
                        }
                        else if (salesOrder.Remark != null && salesOrder.Remark.Length > 0)
                        {
                            lineArr.Add(new LineStr(CreateCenteredString(salesOrder.Remark, numberCols), TextAlignHeader, font_print_size));
                        }
                        lineArr.Add(new LineStr("", HorizontalAlignment.Left, null));
                    }

                    // Resets to regular, left-aligned rows for the item list.
                    font_print_size = new System.Drawing.Font("Consolas", 8, FontStyle.Regular);
                    TextAlignHeader = HorizontalAlignment.Left;

                    // kitchenName stays empty in this loop, so the variant branch below takes
                    // item.ItemName as its text.
                    String kitchenName = "";
                    foreach (SalesOrderItem item in salesOrder.ActiveOrderItems)
                    {
                        // A new regular font for each item, so every item starts from the same
                        // weight.
                        font_print_size = new System.Drawing.Font("Consolas", 8, FontStyle.Regular);
                        if (item.ItemVariantName != null && item.ItemVariantName.Length > 0)
                        {
                            var item_text = kitchenName != null && kitchenName != "" ? string.Format("- {0} ({1})", item.ItemVariantName, kitchenName) : item.ItemName;

                            // Collects, in order, the characters in the CJK Unified Ideographs
                            // range U+4E00 to U+9FFF. When the name is long, they are moved to
                            // their own indented row.
                            var item_text_ch = new string(item_text.Where(c => c >= '\u4e00' && c <= '\u9fff').ToArray());
                            var count_ch = item_text_ch.Length;

                            // For names shorter than numberCols - 4, this cut is the whole name
                            // and is printed as one row.
                            string line1 = item_text.Substring(0, Math.Min(numberCols, item_text.Length));
                            string line2 = item_text.Length > numberCols ? item_text.Substring(numberCols, Math.Min(numberCols, item_text.Length - numberCols)) : "";

                            // Names within four columns of the width are split. The first row is
                            // the leading (length - CJK count) characters, capped at numberCols,
                            // and the CJK characters go on a second row indented by three spaces.
                            // With 32 columns, a 33-character name ending in two CJK characters
                            // prints its first 31 characters, then three spaces and the two CJK
                            // characters. A 40-character name with no CJK prints 32 characters and
                            // a row of three spaces.
                            if (item_text.Length + 4 >= numberCols)
                            {
                                line1 = item_text.Substring(0, Math.Min(numberCols, item_text.Length - count_ch));
                                line2 = new String(' ', 3) + item_text_ch;
                                lineArr.Add(new LineStr(line1, TextAlignHeader, font_print_size));
                                lineArr.Add(new LineStr(line2, TextAlignHeader, font_print_size));
                            }
                            else
                            {
                                lineArr.Add(new LineStr(line1, TextAlignHeader, font_print_size));
                            }

                            // Format uses only {0}. The alignment and font after it are extra
                            // format arguments, so the row is just the variant in parentheses,
                            // with no font.
                            lineArr.Add(new LineStr(string.Format("({0})", item.ItemVariantName, TextAlignHeader, font_print_size), HorizontalAlignment.Left, null));
                        }
                        else
                        {
                            var item_text = string.Format("{0}", item.ItemName);

                            string line1 = item_text.Substring(0, Math.Min(numberCols, item_text.Length));
                            string line2 = item_text.Length > numberCols ? item_text.Substring(numberCols, Math.Min(numberCols, item_text.Length - numberCols)) : "";

                            // A combo parent prints its full name on one row, with no width cut or
                            // CJK split. Its components may follow below the price row.
                            if(item.ProductComboId > 0)
                            {
                                lineArr.Add(new LineStr(item.ItemName, TextAlignHeader, font_print_size));
                            } else
                            {
                                // Same long-name rule as the variant branch: the leading non-CJK
                                // length goes on the first row and the CJK characters go on an
                                // indented second row.
                                var item_text_ch = new string(item_text.Where(c => c >= '\u4e00' && c <= '\u9fff').ToArray());
                                var count_ch = item_text_ch.Length;

                                if (item_text.Length + 4 >= numberCols)
                                {
                                    line1 = item_text.Substring(0, Math.Min(numberCols, item_text.Length - count_ch));
                                    line2 = new String(' ', 3) + item_text_ch;
                                    lineArr.Add(new LineStr(line1, TextAlignHeader, font_print_size));
                                    lineArr.Add(new LineStr(line2, TextAlignHeader, font_print_size));
                                }
                                else
                                {
                                    lineArr.Add(new LineStr(line1, TextAlignHeader, font_print_size));
                                }
                            }
                        }

                        // The serial number row is added only for items that have one.
                        if (item.SerialNo != null && item.SerialNo.Length > 0)
                        {
                            lineArr.Add(new LineStr(string.Format("{0} : {1}", Resources.serial_no, item.SerialNo), TextAlignHeader, font_print_size));
                        }

                        // Price row: ten spaces, then the price and "x" quantity, padded to half
                        // the width, then the line amount right-aligned in the other half. With 42
                        // columns and "12.00 x2", the left part is 18 characters padded to 21, and
                        // the amount fills the last 21.
                        lineArr.Add(new LineStr(string.Format("{0}{1} x{2}", new String(' ', 10), item.FPrice, item.FQty).PadRight(numberCols/2) + string.Format("{0}", item.FAmount).PadLeft(numberCols/2), TextAlignHeader, font_print_size));

                        // item combo 
                        if (!salesOrder.IsReceiptHideComboItems && item.OrderItemProducts != null && item.OrderItemProducts.Count > 0)
                        {
                            foreach (SalesOrderItemProduct soip in item.OrderItemProducts)
                            {
                                String itemQty = "";

                                itemQty = string.Format("   {0}x {1}", NumberFormat.ToString3(soip.Qty), soip.ItemName);

                                var itemQty_ch = new string(itemQty.Where(c => c >= '\u4e00' && c <= '\u9fff').ToArray());
                                var count_ch = itemQty_ch.Length;

                                var line1 = itemQty.Substring(0, Math.Min(numberCols, itemQty.Length));
                                var line2 = itemQty.Length > numberCols ? itemQty.Substring(numberCols, Math.Min(numberCols, itemQty.Length - numberCols)) : "";

                                line2 = new String(' ', 6) + line2;

                                // A component at or over numberCols - 8 characters uses the CJK
                                // split with a six-space indent on the second row, and a shorter
                                // one prints whole. With 32 columns, the cutoff is 24 characters.
                                if (itemQty.Length >= numberCols - 8)
                                {
                                    line1 = itemQty.Substring(0, Math.Min(numberCols, itemQty.Length - count_ch));
                                    line2 = new String(' ', 6) + itemQty_ch;
                                    lineArr.Add(new LineStr(line1, TextAlignHeader, font_print_size));
                                    lineArr.Add(new LineStr(line2, TextAlignHeader, font_print_size));
                                }
                                else
                                {
                                    lineArr.Add(new LineStr(line1, TextAlignHeader, font_print_size));
                                }
                            }
                        }

                        if (item.OrderItemAddons != null && item.OrderItemAddons.Count > 0)
                        {
                            foreach (SalesOrderItemAddOn a in item.OrderItemAddons)
                            {
                                 // The add-on quantity is per unit of the item, so it is
                                 // multiplied by the item quantity and cast to int, which drops
                                 // any fraction. For example, 2 per unit on 3 items prints +6.
                                 lineArr.Add(new LineStr(string.Format("{0}+{1} {2} @{3}", new String(' ', 3), (int)(a.Qty * item.Qty), a.Name, NumberFormat.ToString(a.Price)), TextAlignHeader, font_print_size));
                            }
                        }

                        if (item.Note != null && item.Note.Length > 0)
                        {
                            // Each line of the item note becomes its own row prefixed with three
                            // spaces and "**". Format again ignores the trailing arguments, and
                            // the row has no font.
                            foreach (String note in item.Note.Split('\n'))
                            {
                                lineArr.Add(new LineStr(string.Format("{0}**{1}", new String(' ', 3), note, TextAlignHeader, font_print_size), HorizontalAlignment.Left, null));
                            }
                        }

                        // An item discount prints only when positive, with its percentage added
                        // when a rate is set.
                        if (item.DiscountAmount > 0)
                        {
                            if (item.DiscountRate > 0)
                            {
                                lineArr.Add(new LineStr(string.Format("    -{0} ({1})%", item.FDiscountAmount, item.FDiscountPercent), TextAlignHeader, font_print_size));
                            }
                            else
                            {
                                lineArr.Add(new LineStr(string.Format("    -{0}", item.FDiscountAmount), TextAlignHeader, font_print_size));
                            }
                        }

                        // A blank row closes each item, so items are separated on paper.
                        lineArr.Add(new LineStr("", TextAlignHeader, font_print_size));
                    }
                }

                // Start of the totals block. The font is regular here whichever path the item
                // section took.
                lineArr.Add(new LineStr(PrintLine(numberCols), HorizontalAlignment.Left, null));
                lineArr.Add(new LineStr(Resources.subtotal.PadRight(numberCols/2) + (salesOrder.FOrderAmount).PadLeft(numberCols/2), TextAlignHeader, font_print_size));


                // The order discount label is chosen in this order: the discount name, then "Disc.
                // n%" when a rate exists, then plain "Disc. ".
                if (salesOrder.DiscountAmount > 0)
                {
                    if (salesOrder.DiscountName != null && salesOrder.DiscountName.Length > 0)
                    {
                        lineArr.Add(new LineStr((salesOrder.DiscountName).PadRight(numberCols/2) + string.Format("-{0}", salesOrder.FDiscountAmount).PadLeft(numberCols/2), TextAlignHeader, font_print_size));
                    }
                    else if (salesOrder.DiscountRate > 0)
                    {
                        lineArr.Add(new LineStr(string.Format("Disc. {0}%", salesOrder.FDiscountPercent).PadRight(numberCols/2) + string.Format("-{0}", salesOrder.FDiscountAmount).PadLeft(numberCols/2), TextAlignHeader, font_print_size));
                    }
                    else
                    {
                        lineArr.Add(new LineStr(string.Format("{0}", "Disc. ").PadRight(numberCols/2) + string.Format("-{0}", salesOrder.FDiscountAmount).PadLeft(numberCols/2), TextAlignHeader, font_print_size));
                    }
                }

                if (salesOrder.ServiceChargeAmount > 0)
                {
                    lineArr.Add(new LineStr(string.Format("{0} {1}%", Resources.service_charge, salesOrder.FServiceChargePercent).PadRight(numberCols/2) + string.Format("{0}", salesOrder.FServiceChargeAmount).PadLeft(numberCols/2), TextAlignHeader, font_print_size));
                }

                if (salesOrder.ShippingCost > 0)
                {
                    lineArr.Add(new LineStr(Resources.shipping.PadRight(numberCols/2) + string.Format("{0}", salesOrder.FShippingCost).PadLeft(numberCols/2), TextAlignHeader, font_print_size));
                }

                // Tax is hidden on printers tagged [HT]. It is also hidden when Extra marks a
                // deposit and CustomerId is positive, and a null Extra always allows it. The row
                // is labelled with PaymentChargeName and the tax percentage.
                if (salesOrder.TaxAmount > 0 && !salesOrder.PrinterName.Contains("[HT]"))
                {
                    if (extra == null || (!extra.IsDeposit || salesOrder.CustomerId <= 0))
                    {
                        lineArr.Add(new LineStr(string.Format("{0} {1}%", salesOrder.PaymentChargeName, salesOrder.FTaxPercent).PadRight(numberCols/2) + string.Format("{0}", salesOrder.FTaxAmount).PadLeft(numberCols/2), TextAlignHeader, font_print_size));
                    }
                }

                // Redeemed points are hidden on printers tagged [HLP].
                if (salesOrder.RedeemedAmount > 0 && !salesOrder.PrinterName.Contains("[HLP]"))
                {
                    lineArr.Add(new LineStr(string.Format("{0} -{1} pts", Resources.redeemed, salesOrder.FRedeemedPoints).PadRight(numberCols/2) + string.Format("{0}", salesOrder.FRedeemedAmount).PadLeft(numberCols/2), TextAlignHeader, font_print_size));
                }

                // Unlike the other adjustments, rounding prints whenever it is nonzero, including
                // negative values.
                if (salesOrder.RoundedAmount != 0)
                {
                    lineArr.Add(new LineStr(Resources.rounding.PadRight(numberCols/2) + string.Format("{0}", salesOrder.FRoundedAmount).PadLeft(numberCols/2), TextAlignHeader, font_print_size));
                }

                if (salesOrder.PaymentChargeAmount > 0)
                {
                    // The label is PaymentModeId converted to text, followed by the charge
                    // percentage.
                    var pay_name = salesOrder.PaymentModeId + "";
                    if (pay_name == null || pay_name.Length == 0) pay_name = Resources.payment_charge;
                    lineArr.Add(new LineStr(string.Format("{0} {1}%", pay_name, salesOrder.FPaymentChargePercent).PadRight(numberCols/2) + string.Format("{0}", salesOrder.FPaymentChargeAmount).PadLeft(numberCols/2), TextAlignHeader, font_print_size));
                }

                lineArr.Add(new LineStr(PrintLine(numberCols), HorizontalAlignment.Left, null));

                // Grand total is printed in bold. The font returns to regular only inside the
                // payment branch below, so when PaymentModeId is 0 the rows after it stay bold.
                font_print_size = new System.Drawing.Font("Consolas", 8, FontStyle.Bold);
                lineArr.Add(new LineStr(Resources.grand_total.PadRight(numberCols/2) + string.Format("{0} {1}", salesOrder.CurrencySymbol, salesOrder.FTotalAmount).PadLeft(numberCols/2), TextAlignHeader, font_print_size));

                if (salesOrder.PaymentModeId > 0)
                {
                    font_print_size = new System.Drawing.Font("Consolas", 8, FontStyle.Regular);
                    decimal final_payment_amt = salesOrder.PaymentAmount;

                    // For payment mode id 1 with no second mode, the printed amount is
                    // TenderedAmount rather than PaymentAmount. Change due is printed separately
                    // below.
                    if (salesOrder.PaymentModeId == 1 && salesOrder.PaymentModeId2 == 0)
                    {
                        final_payment_amt = salesOrder.TenderedAmount;
                    }

                    lineArr.Add(new LineStr(salesOrder.PaymentModeName.PadRight(numberCols / 2) + string.Format("{0} {1}", salesOrder.CurrencySymbol, NumberFormat.ToString(final_payment_amt)).PadLeft(numberCols/2), TextAlignHeader, font_print_size));
                    font_print_size = new System.Drawing.Font("Consolas", 8, FontStyle.Regular);

                    if (salesOrder.PaymentRef != null && salesOrder.PaymentRef.Length > 0)
                    {
                        lineArr.Add(new LineStr(string.Format("Ref : {0}", salesOrder.PaymentRef), TextAlignHeader, font_print_size));
                    }

                    // The due date is shown only when it is strictly after today's date.
                    if (salesOrder.PaymentDueDate > System.DateTime.Today)
                    {
                        lineArr.Add(new LineStr(string.Format("{0} : {1}", Resources.payment_due_date, salesOrder.PaymentDueDate.ToString("dd MMM yyyy")), TextAlignHeader, font_print_size));
                    }

                    // A second payment method gets its own amount row, plus its reference when
                    // present.
                    if (salesOrder.PaymentModeId2 > 0)
                    {
                        lineArr.Add(new LineStr(salesOrder.PaymentModeName2.PadRight(numberCols / 2) + string.Format("{0} {1}", salesOrder.CurrencySymbol, NumberFormat.ToString(salesOrder.PaymentAmount2)).PadLeft(numberCols/2), TextAlignHeader, font_print_size));

                        if (salesOrder.PaymentRef2 != null && salesOrder.PaymentRef2.Length > 0)
                        {
                            lineArr.Add(new LineStr(string.Format("Ref : {0}", salesOrder.PaymentRef2), TextAlignHeader, font_print_size));
                        }
                    }
                }

                if (salesOrder.CreditPaymentAmount > 0 && salesOrder.CreditPayments != null)
                {
                    foreach (CreditPayment cp in salesOrder.CreditPayments)
                    {
                        // Each credit payment row has no font. It is followed by
                        // salesOrder.PaymentDate, so every entry shows the same date.
                        lineArr.Add(new LineStr(cp.PaymentModeName.PadRight(numberCols/2) + string.Format("{0} {1}", salesOrder.CurrencySymbol, NumberFormat.ToString(cp.PaymentAmount)).PadLeft(numberCols/2), TextAlignHeader, null));

                        lineArr.Add(new LineStr(string.Format("{0} : {1}", Resources.payment_date, salesOrder.PaymentDate.ToString("dd MMM yyyy")), TextAlignHeader, font_print_size));
                    }

                    // Outstanding is TotalAmount minus CreditPaymentAmount, for example 150000 -
                    // 100000 = 50000, shown with the currency symbol.
                    var outstanding = salesOrder.TotalAmount - salesOrder.CreditPaymentAmount;

                    lineArr.Add(new LineStr(string.Format("{0}", Resources.outstanding_amount).PadRight(numberCols/2) + string.Format("{0} {1}", salesOrder.CurrencySymbol, NumberFormat.ToString(outstanding)).PadLeft(numberCols/2), TextAlignHeader, font_print_size));
                }

                if (salesOrder.ChangeAmount > 0)
                {
                    // Change due prints only when positive.
                    lineArr.Add(new LineStr(string.Format("{0}", Resources.change_due).PadRight(numberCols/2) + string.Format("{0} {1}", salesOrder.CurrencySymbol, NumberFormat.ToString(salesOrder.ChangeAmount)).PadLeft(numberCols/2), TextAlignHeader, font_print_size));
                }

                lineArr.Add(new LineStr("", HorizontalAlignment.Left, null));

                bool summaryTax = !salesOrder.IsDepositTransaction && (salesOrder.TaxAmount != 0 || (salesOrder.ExtraDeserialize != null && salesOrder.ExtraDeserialize.SummaryTax != null));

                // Order notes go into a single row without splitting on newlines, unlike item
                // notes.
                if (salesOrder.Notes != null && salesOrder.Notes.Length > 0)
                {
                    lineArr.Add(new LineStr(salesOrder.Notes, TextAlignHeader, font_print_size));
                }

                // The shipping block prints only when ShippingAddress is non-empty. It lists the
                // recipient with an optional phone, the address, the sub-district, and then city
                // and postal code.
                if (salesOrder.ShippingAddress != null && salesOrder.ShippingAddress.Length > 0)
                {
                    lineArr.Add(new LineStr(string.Format("{0} :", Resources.shipping_to), TextAlignHeader, font_print_size));

                    if (salesOrder.ShippingTo != null && salesOrder.ShippingTo.Length > 0)
                    {
                        if (salesOrder.ShippingPhone != null && salesOrder.ShippingPhone.Length > 0)
                        {
                            lineArr.Add(new LineStr(string.Format("{0} ({1})", salesOrder.ShippingTo, salesOrder.ShippingPhone), TextAlignHeader, font_print_size));
                        }
                        else
                        {
                            lineArr.Add(new LineStr(string.Format("{0}", salesOrder.ShippingTo), TextAlignHeader, font_print_size));
                        }
                    }

                    lineArr.Add(new LineStr(salesOrder.ShippingAddress, TextAlignHeader, font_print_size));

                    if (salesOrder.ShippingSubdistrictName != null && salesOrder.ShippingSubdistrictName.Length > 0)
                    {
                        lineArr.Add(new LineStr(string.Format("{0}", salesOrder.ShippingSubdistrictName), TextAlignHeader, font_print_size));
                    }

                    // City and postal code are joined with no separator. The row is added even
                    // when both are empty, which gives a blank row.
                    shipping_addr = "";

                    if (salesOrder.ShippingCityName != null && salesOrder.ShippingCityName.Length > 0)
                    {
                        shipping_addr = string.Format("{0}", salesOrder.ShippingCityName);
                    }

                    if (salesOrder.ShippingPostalCode != null && salesOrder.ShippingPostalCode.Length > 0)
                    {
                        shipping_addr += string.Format("{0}", salesOrder.ShippingPostalCode);
                    }

                    lineArr.Add(new LineStr(shipping_addr, TextAlignHeader, font_print_size));
                }

                // The points block is for customers with a positive id and some beginning or
                // balance points. The redeemed row appears only when points were redeemed.
                if (salesOrder.CustomerId > 0)
                {
                    if (salesOrder.BeginningPoints > 0 || salesOrder.BalancePoints > 0)
                    {
                        lineArr.Add(new LineStr(Resources.beginning_points.PadRight(numberCols/2) + string.Format("{0}", NumberFormat.ToString(salesOrder.BeginningPoints)).PadLeft(numberCols/2), TextAlignHeader, font_print_size));
                        lineArr.Add(new LineStr(Resources.earned_points.PadRight(numberCols/2) + string.Format("{0}", NumberFormat.ToString(salesOrder.EarnedPoints)).PadLeft(numberCols/2), TextAlignHeader, font_print_size));

                        if (salesOrder.RedeemedPoints > 0)
                        {
                            lineArr.Add(new LineStr(Resources.redeemed_points.PadRight(numberCols/2) + string.Format("{0}", NumberFormat.ToString(salesOrder.RedeemedPoints)).PadLeft(numberCols/2), TextAlignHeader, font_print_size));
                        }

                        lineArr.Add(new LineStr(Resources.total_points.PadRight(numberCols/2) + string.Format("{0}", NumberFormat.ToString(salesOrder.BalancePoints)).PadLeft(numberCols/2), TextAlignHeader, font_print_size));
                    }
                }

                lineArr.Add(new LineStr("", HorizontalAlignment.Left, null));

                // The server is named again when their id differs from the cashier's.
                if (salesOrder.ServeById != salesOrder.CashierId)
                {
                    lineArr.Add(new LineStr(string.Format("{0} : {1}", Resources.served_by, salesOrder.ServeByName), TextAlignHeader, font_print_size));
                    lineArr.Add(new LineStr("", HorizontalAlignment.Left, null));
                }

                // The footer is pre-padded and also marked Center, and it stays one LineStr even
                // if it holds newlines. From here TextAlignHeader is Center, but the remaining
                // rows pass Left explicitly.
                if (salesOrder.ReceiptFooter != null && salesOrder.ReceiptFooter.Length > 0)
                {
                    TextAlignHeader = HorizontalAlignment.Center;
                    lineArr.Add(new LineStr(CreateCenteredString(salesOrder.ReceiptFooter, numberCols), TextAlignHeader, font_print_size));

                    lineArr.Add(new LineStr("", HorizontalAlignment.Left, null));
                }

                // Trailing blank rows depend on PrinterName tags. No tag gives three, [T3] gives
                // six, [-T3] gives none, and both tags give three.
                if (!salesOrder.PrinterName.Contains("[-T3]")) {
                    lineArr.Add(new LineStr("", HorizontalAlignment.Left, null));
                    lineArr.Add(new LineStr("", HorizontalAlignment.Left, null));
                    lineArr.Add(new LineStr("", HorizontalAlignment.Left, null));
                }

                if (salesOrder.PrinterName.Contains("[T3]"))
                {
                    lineArr.Add(new LineStr("", HorizontalAlignment.Left, null));
                    lineArr.Add(new LineStr("", HorizontalAlignment.Left, null));
                    lineArr.Add(new LineStr("", HorizontalAlignment.Left, null));
                }

                // The list is copied to an array in the same top-to-bottom order.
                return lineArr.ToArray();
            }
            catch (Microsoft.PointOfService.PosControlException pe)
            {
                // A bare throw rethrows the same exception with its original stack trace.
                throw;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

    }
}
