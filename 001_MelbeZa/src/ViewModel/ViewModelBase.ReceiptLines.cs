/*
 * Builds the text lines of a printed sales receipt for one order and returns them as an array of
 * LineStr. Each line holds a string already padded or centered to a fixed character width, an
 * alignment and a Consolas font, or null for the default font. The lines come in a fixed order:
 * banners, store header, time and staff, order number, table or channel identifier, items, totals,
 * payments, tax notes, item count, notes, shipping address, loyalty points, included service
 * charge, server, footer and trailing feed lines. The output depends on the order's fields, on
 * store settings in Store, and on bracketed tags found anywhere in the printer setting's name. If
 * an exception is thrown, the lines built so far are returned instead.
 */
using Gma.QrCodeNet.Encoding;
using Microsoft.PointOfService;
using Newtonsoft.Json;
using MelbeZa.Data;
using MelbeZa.Helper;
using MelbeZa.Model;
using MelbeZa.Model.db;
using PrinterLibrary;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.Device.Location;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Media;
using Point = System.Drawing.Point;

namespace MelbeZa.ViewModel
{
    public abstract partial class ViewModelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Returns one LineStr per printed row, built top to bottom. Printer behaviour is switched
        /// by substrings of printerSetting.Name tested with Contains: [NOD], [HRP], [MOD], [HT],
        /// [HLP], [HTD], [HTX], [-T3], [T3] and the unbracketed AXQ. isCheckOrder selects the
        /// order-time and served-by heading instead of the sale-time and cashier heading, and
        /// isReprint adds a "(REPRINT)" banner.
        /// </summary>
        private LineStr[] PrintReceiptDataArr(PrinterSetting printerSetting, SalesOrder salesOrder, 
            bool isCheckOrder, bool isReprint)
        {
            // The only accumulator. Both catch blocks return it as it stands, so a failure partway
            // through still yields every line added before the failure.
            var receipt = new List<LineStr>();
            var _cityName = "";
            // Character width of one receipt line. Every pad, cut and centering below is measured
            // against this value, so changing it reflows the whole layout.
            var maxCharPerLine = Properties.Settings.Default.MaxCharPerLine;
            // Font for the banners and store header. The variable is reassigned at each section,
            // and each LineStr receives whichever font object it holds at that moment.
            var receiptFontSetting = new System.Drawing.Font("Consolas", 9, System.Drawing.FontStyle.Regular);
            try
            {
                var isIdr = printerSetting.Name.Contains("[IDR]");
                // The order's Extra JSON is parsed once here. It is used only for the deposit
                // check before the tax line, which also accepts a null result.
                var extraDesirial = JsonConvert.DeserializeObject<SalesOrderExtra>(salesOrder.Extra);

                var left = HorizontalAlignment.Left;
                // The no-decimal flag is set on the order before any of its formatted amount
                // properties are read further down.
                salesOrder.NoDecimal = printerSetting.Name.Contains("[NOD]");
                // A Status of "X" puts a centered voided banner at the very top, ahead of the
                // other banners.
                if (salesOrder.Status != null && salesOrder.Status.Equals("X"))
                {
                    receipt.Add(new LineStr(CreateCenteredString(Properties.Resources.voided, maxCharPerLine), left, receiptFontSetting));
                }
                // The not-a-receipt banner needs three things: a check order,
                // Store.ReceiptCheckTitleNormal turned off, and no [HRP] tag in the printer name.
                // The [HRP] tag also suppresses the reprint banner below.
                if (isCheckOrder && !Store.ReceiptCheckTitleNormal && !printerSetting.Name.Contains("[HRP]"))
                {
                    receipt.Add(new LineStr(CreateCenteredString(Properties.Resources.not_receipt, maxCharPerLine), left, receiptFontSetting));
                    receipt.Add(new LineStr("", HorizontalAlignment.Left, null));
                }
                if (isReprint && !printerSetting.Name.Contains("[HRP]"))
                {
                    receipt.Add(new LineStr(CreateCenteredString("(REPRINT)", maxCharPerLine), left, receiptFontSetting));
                    receipt.Add(new LineStr("", HorizontalAlignment.Left, null));
                }
                // Store header lines are split on '\n' and each one is centered. A null or empty
                // header adds nothing, not even the trailing blank line.
                if ((Store.ReceiptHeader != null) && (Store.ReceiptHeader.Length > 0))
                {
                    foreach (var line in Store.ReceiptHeader.Split('\n'))
                    {
                        // A header line longer than the width is cut into two centered rows. For
                        // example, with width 32 and a 70-character line, row one holds characters
                        // 0–31 and row two holds characters 32–63. Characters 64–69 are not
                        // printed.
                        if (line.Length > maxCharPerLine)
                        {
                            var line1 = line.Substring(0, Math.Min(maxCharPerLine, line.Length));
                            receipt.Add(new LineStr(CreateCenteredString(line1, maxCharPerLine), left, receiptFontSetting));
                            var line2 = line.Length > maxCharPerLine ?
                                line.Substring(maxCharPerLine, Math.Min(maxCharPerLine, line.Length - maxCharPerLine)) : "";
                            receipt.Add(new LineStr(CreateCenteredString(line2, maxCharPerLine), left, receiptFontSetting));
                        }
                        else
                        {
                            receipt.Add(new LineStr(CreateCenteredString(line, maxCharPerLine), left, receiptFontSetting));
                        }
                    }
                    receipt.Add(new LineStr("", HorizontalAlignment.Left, null));
                }

                // DATE & CASHIER
                receiptFontSetting = new System.Drawing.Font("Consolas", 8, System.Drawing.FontStyle.Regular);
                // Integer half of the width, used for two-column rows. With an odd width such as
                // 33, each half is 16, so padded rows come out at 32 characters.
                var halfMaxCharPerLine = maxCharPerLine / 2;

                if (isCheckOrder)
                {
                    string strText;
                    string tempStr;
                    strText = Properties.Resources.order_time;
                    // Heading row for a check order: the order-time label sits on the left and the
                    // served-by label fills the rest. If the long served-by label does not fit the
                    // remaining width, it is cut to that width. Otherwise the short label is
                    // right-aligned in that space.
                    if (Properties.Resources.served_by.Length > (maxCharPerLine - strText.Length))
                    {
                        tempStr = Properties.Resources.served_by.Substring(0, (maxCharPerLine - strText.Length));
                    }
                    else
                    {
                        tempStr = Properties.Resources.served_by_short.PadLeft(maxCharPerLine - strText.Length);
                    }
                    receipt.Add(new LineStr(strText + tempStr, left, receiptFontSetting));
                    // The format "MMM dd, yyyy HH:mm" always produces 18 characters. At width 32,
                    // that leaves 14 characters for the server name.
                    strText = salesOrder.OrderTime.ToString("MMM dd, yyyy HH:mm");
                    // A name longer than the remaining width is cut to it. For example, a
                    // 20-character name at width 32 keeps its first 14 characters, so the row is
                    // exactly 32 wide.
                    if (salesOrder.ServeByName.Length > (maxCharPerLine - strText.Length))
                    {
                        tempStr = salesOrder.ServeByName.Substring(0, (maxCharPerLine - strText.Length));
                    }
                    else
                    {
                        // The name fits, so it is padded to line up with the right edge.
                        tempStr = salesOrder.ServeByName.PadLeft(maxCharPerLine - strText.Length);
                    }
                    receipt.Add(new LineStr(strText + tempStr, left, receiptFontSetting));
                }
                else
                {
                    string strText;
                    string tempStr;
                    // Same two-row layout for a completed sale. Here the cashier label and name
                    // are left-aligned after the time by PadRight, not right-aligned.
                    strText = Properties.Resources.sale_time;
                    if (Properties.Resources.cashier.Length > (maxCharPerLine - strText.Length))
                    {
                        tempStr = Properties.Resources.cashier.Substring(0, (maxCharPerLine - strText.Length));
                    }
                    else
                    {
                        tempStr = Properties.Resources.cashier.PadRight(maxCharPerLine - strText.Length);
                    }
                    receipt.Add(new LineStr(strText + tempStr, left, receiptFontSetting));
                    strText = salesOrder.OrderTime.ToString("MMM dd, yyyy HH:mm");
                    if (salesOrder.CashierName.Length > (maxCharPerLine - strText.Length))
                    {
                        tempStr = salesOrder.CashierName.Substring(0, (maxCharPerLine - strText.Length));
                    }
                    else
                    {
                        // The cashier name fits, so it is padded to the remaining width.
                        tempStr = salesOrder.CashierName.PadRight(maxCharPerLine - strText.Length);
                    }
                    receipt.Add(new LineStr(strText + tempStr, left, receiptFontSetting));
                }
                receipt.Add(new LineStr("", HorizontalAlignment.Left, null));
                // The customer row needs both a positive CustomerId and a non-empty name. A
                // walk-in name with CustomerId 0 is handled in the identifier block instead.
                if (salesOrder.CustomerId > 0 && salesOrder.CustomerName != null && salesOrder.CustomerName.Length > 0)
                {
                    receipt.Add(new LineStr(String.Format("{0} : {1}", Properties.Resources.customer, salesOrder.CustomerName), left, receiptFontSetting));
                }

                // ORDER NO                
                if (Store.RestoMode && salesOrder.TotalGuest > 0)
                {
                    // In resto mode with guests, the order number fills the left half and the
                    // guest count is right-aligned in the right half. This branch takes priority
                    // over the remark and plain order-number rows.
                    receipt.Add(new LineStr($"#{salesOrder.OrderNo}".PadRight(halfMaxCharPerLine) +
                        $"{salesOrder.TotalGuest} {Properties.Resources.guest}".PadLeft(halfMaxCharPerLine),
                        left, receiptFontSetting));
                }
                else if (salesOrder.Remark != null && salesOrder.Remark.Length > 0 &&
                    !salesOrder.Remark.Contains("DINE-IN") &&
                    !salesOrder.Remark.Contains("TAKE-AWAY") &&
                    !salesOrder.Remark.Contains("DELIVERY") &&
                    !salesOrder.Remark.Contains("GOFOOD") &&
                    !salesOrder.Remark.Contains("GRABFOOD") &&
                    !salesOrder.Remark.Contains("SHOPEEFOOD") &&
                    !salesOrder.Remark.Contains("TRAVELOKA-EATS"))
                {
                    // A remark that contains none of the channel keywords is shown beside the
                    // order number. Remarks that do contain a keyword are printed in the
                    // identifier block instead.
                    receipt.Add(new LineStr($"#{salesOrder.OrderNo}".PadRight(halfMaxCharPerLine) +
                        salesOrder.Remark.PadLeft(halfMaxCharPerLine),
                        left, receiptFontSetting));
                }
                else if (salesOrder.OrderNo != null && salesOrder.OrderNo.Length > 0 && !Store.HideOrderNo)
                {
                    // The fallback is the order number alone. It is printed only when OrderNo is
                    // non-empty and Store.HideOrderNo is off.
                    receipt.Add(new LineStr($"#{salesOrder.OrderNo}".PadRight(halfMaxCharPerLine), left, null));
                }
                // Separator row. PrintLine is given the width, and the row is placed before and
                // after the Item/Amount column heading.
                receipt.Add(new LineStr(PrintLine(maxCharPerLine), HorizontalAlignment.Left, null));
                ////// *****************************************End Header************************************************
                receipt.Add(new LineStr(Properties.Resources.item.PadRight(halfMaxCharPerLine) +
                    Properties.Resources.amount.PadLeft(halfMaxCharPerLine),
                    left, receiptFontSetting));
                receipt.Add(new LineStr(PrintLine(maxCharPerLine), HorizontalAlignment.Left, null));

                // *****************************************Detail************************************************
                if (salesOrder.ActiveOrderItems != null)
                {
                    // The table or channel identifier is printed in bold, 8 point.
                    receiptFontSetting = new System.Drawing.Font("Consolas", 8, System.Drawing.FontStyle.Bold);
                    // IDENTIFIER FOR TAKE AWAY / DINE IN
                    if (Store.RestoMode)
                    {
                        // The identifier block is entered in resto mode when the remark contains a
                        // channel keyword, when a table number exists, or when Store.WithQueue is
                        // set. In the queue-only case none of the inner rows may match, and only
                        // the closing blank line is added.
                        if ((salesOrder.Remark != null && salesOrder.Remark.Length > 0 &&
                            (salesOrder.Remark.Contains("DINE-IN") ||
                            salesOrder.Remark.Contains("TAKE-AWAY") ||
                            salesOrder.Remark.Contains("DELIVERY") ||
                            salesOrder.Remark.Contains("GOFOOD") ||
                            salesOrder.Remark.Contains("GRABFOOD") ||
                            salesOrder.Remark.Contains("SHOPEEFOOD") ||
                            salesOrder.Remark.Contains("TRAVELOKA-EATS"))) ||
                            (salesOrder.TableNo != null && salesOrder.TableNo.Length > 0 || Store.WithQueue))
                        {
                            // A table number wins over a walk-in customer name. It is combined as
                            // "Remark (Table)" when the remark holds a channel keyword.
                            if (salesOrder.TableNo != null && salesOrder.TableNo.Length > 0)
                            {
                                // A null Remark falls through to the table number alone.
                                if (salesOrder.Remark != null && salesOrder.Remark.Length > 0 &&
                                    (salesOrder.Remark.Contains("DINE-IN") ||
                                    salesOrder.Remark.Contains("TAKE-AWAY") ||
                                    salesOrder.Remark.Contains("DELIVERY") ||
                                    salesOrder.Remark.Contains("GOFOOD") ||
                                    salesOrder.Remark.Contains("GRABFOOD") ||
                                    salesOrder.Remark.Contains("SHOPEEFOOD") ||
                                    salesOrder.Remark.Contains("TRAVELOKA-EATS")))
                                {
                                    receipt.Add(new LineStr(CreateCenteredString($"{salesOrder.Remark} ({salesOrder.TableNo})", maxCharPerLine), left, receiptFontSetting));
                                }
                                else
                                {
                                    receipt.Add(new LineStr(CreateCenteredString(salesOrder.TableNo, maxCharPerLine), left, receiptFontSetting));
                                }
                            }
                            else if (salesOrder.CustomerId == 0 && salesOrder.CustomerName != null && salesOrder.CustomerName.Length > 0)
                            {
                                // A walk-in customer (CustomerId 0 with a name) is printed as
                                // "Remark (Name)". This row is not centered and uses the default
                                // font.
                                receipt.Add(new LineStr($"{salesOrder.Remark} ({salesOrder.CustomerName})", left, null));
                            }
                            else if (salesOrder.Remark != null && salesOrder.Remark.Length > 0)
                            {
                                receipt.Add(new LineStr(CreateCenteredString(salesOrder.Remark, maxCharPerLine), left, receiptFontSetting));
                            }
                            // Closes the identifier block with a blank row, whichever inner branch
                            // ran.
                            receipt.Add(new LineStr("", HorizontalAlignment.Left, null));
                        }
                    }
                    // *******************END IDENTIFIER FOR TAKE AWAY / DINE IN **************************
                    // ITEMS
                    receiptFontSetting = new System.Drawing.Font("Consolas", 8, System.Drawing.FontStyle.Regular);
                    left = HorizontalAlignment.Left;

                    // The receipt's item list comes from the order, with quantities merged
                    // according to Store.ReceiptMergeQty. Each item is wrapped so it can be sorted
                    // by ModifiedBy.
                    var items = new List<SalesOrderItemModified>();
                    foreach (var soItem in salesOrder.GetReceiptOrderItems(Store.ReceiptMergeQty))
                    {
                        items.Add(new SalesOrderItemModified(soItem));
                    }

                    // Grouping by ModifiedBy needs the [MOD] tag and at least two distinct
                    // ModifiedBy values among the items. With one value, the list prints in its
                    // original order with no group rows.
                    var grouped = printerSetting.Name.Contains("[MOD]") && items.Select(x => x.ModifiedBy).Distinct().Count() > 1;
                    var lastModified = "";
                    // OrderBy is a stable sort, so items that share a ModifiedBy keep their
                    // relative order inside the group.
                    foreach (var soItem in grouped ? items.OrderBy(x => x.ModifiedBy).ToList() : items)
                    {
                        receiptFontSetting = new System.Drawing.Font("Consolas", 8, System.Drawing.FontStyle.Regular);

                        // Each item's formatted price, quantity and amount follow the same [NOD]
                        // tag as the order totals.
                        soItem.NoDecimal = printerSetting.Name.Contains("[NOD]");
                        // While grouping is on, this header prints only when the modifier
                        // changes.
                        if (grouped && lastModified != soItem.ModifiedBy)
                        {
                            // Remembering the current ModifiedBy makes the next group row appear
                            // only when the value changes in the sorted list.
                            lastModified = soItem.ModifiedBy;
                            receipt.Add(new LineStr(PrintLine(printerSetting.NumberCols), HorizontalAlignment.Left, null));
                            // Cut width for the group row's item text: the line width minus 10. At
                            // width 32, that is 22 characters.
                            var halfIttemQtyPrice = (maxCharPerLine - 10);
                            var itemText = $"{NumberFormat.ToString3(soItem.Qty)}x {soItem.ItemName}"; ;
                            var printline1 = itemText.Substring(0, Math.Min(halfIttemQtyPrice, itemText.Length));

                            var printline2 = itemText.Length > halfIttemQtyPrice ?
                                itemText.Substring(halfIttemQtyPrice, Math.Min(halfIttemQtyPrice, itemText.Length - halfIttemQtyPrice)) : "";

                            // When the quantity-and-name text is wider than the full line, its
                            // first cut segment is printed first. After that, the item text
                            // (without the space after "x") is padded left to half the width.
                            if (itemText.Length > maxCharPerLine)
                            {
                                receipt.Add(new LineStr(printline1, left, receiptFontSetting));
                                receipt.Add(new LineStr($"{NumberFormat.ToString(soItem.Qty)}x{soItem.ItemName}".PadLeft(halfMaxCharPerLine), left, receiptFontSetting));
                            }
                            else
                            {
                                receipt.Add(new LineStr($"{NumberFormat.ToString(soItem.Qty)}x{soItem.ItemName}".PadLeft(halfMaxCharPerLine), left, receiptFontSetting));
                            }
                        }

                        if (soItem.ItemVariantName != null && soItem.ItemVariantName.Length > 0)
                        {
                            // print variant names
                            var variant = soItem.ExtraDeserialize.ProductUomName;
                            // With a unit-of-measure name, the row reads "- Variant (Uom)".
                            // Without one, the plain item name is used, and the variant still
                            // appears on the parenthesised row printed after it.
                            string itemVariant = (variant != null && variant != "")
                                    ? $"- {soItem.ItemVariantName} ({variant})"
                                    : soItem.ItemName;

                            // Collects, in order, the characters in the CJK Unified Ideographs
                            // block (U+4E00–U+9FFF), so they can be moved to a row of their own.
                            var chinese = new string(itemVariant.Where(c => c >= 0x4E00 && c <= 0x9FFF).ToArray());
                            var chineseCount = chinese.Length;

                            var vline1 = itemVariant.Substring(0, Math.Min(maxCharPerLine, itemVariant.Length));
                            var vline2 = itemVariant.Length > maxCharPerLine ?
                                        itemVariant.Substring(maxCharPerLine,
                                        Math.Min(maxCharPerLine, itemVariant.Length - maxCharPerLine)) : "";


                            // If the text plus 4 reaches the width, row one keeps the first
                            // (length − CJK count) characters, capped at the width. Row two then
                            // indents the CJK characters by three spaces. Example at width 32: 30
                            // characters ending in 6 CJK gives 34 ≥ 32, so row one is the first 24
                            // characters and row two is "   " plus the 6 CJK. The cut counts from
                            // the start, so it separates exactly the CJK characters only when they
                            // trail the text.
                            if (itemVariant.Length + 4 >= maxCharPerLine)
                            {
                                vline1 = itemVariant.Substring(0, Math.Min(maxCharPerLine, itemVariant.Length - chineseCount));
                                vline2 = "   " + chinese;
                                receipt.Add(new LineStr(vline1, left, receiptFontSetting));
                                receipt.Add(new LineStr(vline2, left, receiptFontSetting));
                            }
                            else
                            {
                                receipt.Add(new LineStr(vline1, left, receiptFontSetting));
                            }

                            // The variant name is repeated in parentheses on its own row, using
                            // the default font.
                            receipt.Add(new LineStr($"({soItem.ItemVariantName})", HorizontalAlignment.Left, null));
                        }
                        else
                        {
                            // print valgroup name next to name
                            var pu = soItem.ExtraDeserialize.ProductUomName;

                            // Non-variant items get the same "- Name (Uom)" form when a
                            // unit-of-measure name exists.
                            string pun = (pu != null && pu != "")
                                ? $"- {soItem.ItemName} ({pu})"
                                : soItem.ItemName;

                            var aline1 = pun.Substring(0, Math.Min(maxCharPerLine, pun.Length));
                            var aline2 = pun.Length > maxCharPerLine ?
                                pun.Substring(maxCharPerLine, Math.Min(maxCharPerLine, pun.Length - maxCharPerLine)) : "";

                            // A combo product prints only its plain name, with no unit suffix and
                            // no CJK split. Its components follow after the price row.
                            if (soItem.ProductComboId > 0)
                            {
                                receipt.Add(new LineStr(soItem.ItemName, left, receiptFontSetting));
                            }
                            else
                            {
                                var chinese = new string(pun.Where(c => c >= 0x4E00 && c <= 0x9FFF).ToArray());
                                var chineseCount = chinese.Length;

                                // Same wrap rule as for variants: if length + 4 ≥ width, the
                                // leading non-CJK part goes on the first row and the CJK
                                // characters go on an indented second row.
                                if (pun.Length + 4 >= maxCharPerLine)
                                {
                                    aline1 = pun.Substring(0, Math.Min(maxCharPerLine, pun.Length - chineseCount));
                                    aline2 = "   " + chinese;
                                    receipt.Add(new LineStr(aline1, left, receiptFontSetting));
                                    receipt.Add(new LineStr(aline2, left, receiptFontSetting));
                                }
                                else
                                {
                                    receipt.Add(new LineStr(aline1, left, receiptFontSetting));
                                }                                
                            }
                        }

                        if (soItem.SerialNo != null && soItem.SerialNo.Length > 0)
                        {
                            receipt.Add(new LineStr(string.Format("{0} : {1}", Properties.Resources.serial_no, soItem.SerialNo), left, receiptFontSetting));
                        }

                        // Item notes are printed outside resto mode always. In resto mode they are
                        // printed only when Store.ReceiptPrintItemNotes is set.
                        if (!Store.RestoMode || Store.ReceiptPrintItemNotes)
                        {
                            if (soItem.Note != null && soItem.Note.Length > 0)
                            {
                                var sn = "";
                                // When the item's discount voucher code is "BX", the voucher name
                                // is printed instead of the note text. A non-empty Note is still
                                // needed to reach this point.
                                if (!string.IsNullOrEmpty(soItem.ExtraDeserialize.DiscountVoucherCode) && soItem.ExtraDeserialize.DiscountVoucherCode == "BX")
                                {
                                    sn = soItem.ExtraDeserialize.DiscountVoucherName;
                                }
                                else
                                {
                                    sn = soItem.Note;
                                }
                                // Each note line is indented three spaces, prefixed with "**", and
                                // followed by a blank row.
                                foreach (var newLine in sn.Split('\n'))
                                {
                                    receipt.Add(new LineStr($"{new string(' ', 3)}**{newLine}", HorizontalAlignment.Left, null));
                                    receipt.Add(new LineStr("", left, receiptFontSetting));
                                }
                            }
                        }

                        // Price row: ten spaces, then price and quantity, padded to half the
                        // width, with the amount right-aligned in the other half. At width 32: "
                        // 12.000 x2" is 19 characters and the amount adds 16, giving 35.
                        string strText = $"{new string(' ', 10)}{soItem.FPrice} x{soItem.FQty}".PadRight(halfMaxCharPerLine) +
                            $"{soItem.FAmount}".PadLeft(halfMaxCharPerLine);
                        // Overflow is removed from the start of the row, which eats the ten
                        // leading spaces first, but at most 10 characters are removed. In the
                        // example above, 3 characters are removed to reach 32. An overflow beyond
                        // 10 leaves the row longer than the width.
                        if (strText.Length > maxCharPerLine)
                        {
                            int subIndex = (strText.Length - maxCharPerLine) > 10 ? 10 : (strText.Length - maxCharPerLine);
                            strText = strText.Substring(subIndex);
                        }
                        receipt.Add(new LineStr(strText, left, receiptFontSetting));
                        // Combo component rows are printed unless Store.ReceiptHideComboItems is
                        // set. Each starts with three spaces and the quantity.
                        if (!Store.ReceiptHideComboItems
                            && soItem.OrderItemProducts != null && soItem.OrderItemProducts.Count > 0)
                        {
                            foreach (var m in soItem.OrderItemProducts)
                            {
                                var line = "";
                                line = string.Format("   {0}x {1}", NumberFormat.ToString3(m.Qty), m.ItemName);

                                var chinese = new string(line.Where(c => c >= 0x4E00 && c <= 0x9FFF).ToArray());
                                var chineseCount = chinese.Length;

                                var pline1 = line.Substring(0, Math.Min(maxCharPerLine, line.Length));
                                var pline2 = line.Length > maxCharPerLine ?
                                    line.Substring(maxCharPerLine, Math.Min(maxCharPerLine, line.Length - maxCharPerLine)) : "";

                                //space 6 chart
                                pline2 = new string(' ', 6) + pline2;


                                // Components use a tighter threshold than items: the split happens
                                // once the text reaches width − 8. At width 32, a 24-character
                                // component with 4 trailing CJK characters prints 20 characters,
                                // then six spaces and the CJK characters.
                                if (line.Length >= maxCharPerLine - 8)
                                {
                                    pline1 = line.Substring(0, Math.Min(maxCharPerLine, line.Length - chineseCount));
                                    pline2 = new string(' ', 6) + chinese;
                                    receipt.Add(new LineStr(pline1, left, receiptFontSetting));
                                    receipt.Add(new LineStr(pline2, left, receiptFontSetting));
                                }
                                else
                                {
                                    receipt.Add(new LineStr(pline1, left, receiptFontSetting));
                                }
                            }
                        }

                        if (soItem.OrderItemAddons != null && soItem.OrderItemAddons.Count > 0)
                        {
                            foreach (var m in soItem.OrderItemAddons)
                            {
                                // With AXQ in the printer name, the add-on quantity is multiplied
                                // by the item quantity. For example, add-on 2 on an item of 3
                                // prints x6.
                                string qty = NumberFormat.ToString3(printerSetting.Name.Contains("AXQ") ? m.Qty * soItem.Qty : m.Qty);
                                receipt.Add(new LineStr($"{new string(' ', 10)}+{m.FPrice} x{qty} {m.Name}", left, receiptFontSetting));
                            }
                        }

                        // A discount row appears only for a positive discount amount. The
                        // percentage is added only when a rate is set, so amount-only discounts
                        // show just "-amount".
                        if (soItem.DiscountAmount > 0)
                        {
                            if (soItem.DiscountRate > 0)
                            {
                                receipt.Add(new LineStr($"    -{soItem.FDiscountAmount} ({soItem.FDiscountPercent})%", left, receiptFontSetting));
                            }
                            else
                            {
                                receipt.Add(new LineStr($"    -{soItem.FDiscountAmount}", left, receiptFontSetting));
                            }
                        }
                    }
                }

                // ********************** Summary
                receipt.Add(new LineStr(PrintLine(maxCharPerLine), HorizontalAlignment.Left, null));
                // The subtotal label stays on the left and the amount is right-aligned so that the
                // row fills the full width.
                receipt.Add(new LineStr(Properties.Resources.subtotal +
                    salesOrder.FOrderAmount.PadLeft(maxCharPerLine - Properties.Resources.subtotal.Length),
                    left, receiptFontSetting));
                // The order discount label comes from DiscountName if one is set, then "Disc. n%"
                // when a rate exists, and finally the bare "Disc.".
                if (salesOrder.DiscountAmount > 0)
                {
                    if (salesOrder.DiscountName != null && salesOrder.DiscountName.Length > 0)
                    {
                        receipt.Add(new LineStr(salesOrder.DiscountName.Trim() +
                            string.Format("-{0}", salesOrder.FDiscountAmount).PadLeft(maxCharPerLine - salesOrder.DiscountName.Trim().Length),
                            left, receiptFontSetting));
                    }
                    else if (salesOrder.DiscountRate > 0)
                    {
                        receipt.Add(new LineStr($"Disc. {salesOrder.FDiscountPercent}%" +
                            string.Format("-{0}", salesOrder.FDiscountAmount).PadLeft(maxCharPerLine - $"Disc. {salesOrder.FDiscountPercent}%".Length),
                            left, receiptFontSetting));
                    }
                    else
                    {
                        receipt.Add(new LineStr("Disc. " +
                            string.Format("-{0}", salesOrder.FDiscountAmount).PadLeft(maxCharPerLine - "Disc. ".Length),
                            left, receiptFontSetting));
                    }
                }
                if (salesOrder.ServiceChargeAmount > 0)
                {
                    receipt.Add(new LineStr(string.Format("{0} {1}%", Properties.Resources.service_charge, salesOrder.FServiceChargePercent).PadRight(halfMaxCharPerLine) +
                        string.Format("{0}", salesOrder.FServiceChargeAmount).PadLeft(halfMaxCharPerLine),
                        left, receiptFontSetting));
                }
                if (salesOrder.ShippingCost > 0)
                {
                    receipt.Add(new LineStr(Properties.Resources.shipping.PadRight(halfMaxCharPerLine) +
                        string.Format("{0}", salesOrder.FShippingCost).PadLeft(halfMaxCharPerLine),
                        left, receiptFontSetting));
                }
                // The tax row is hidden by the [HT] tag. It is also skipped for a deposit order
                // that belongs to a customer with CustomerId > 0, as read from the Extra JSON.
                if (salesOrder.TaxAmount > 0 && !printerSetting.Name.Contains("[HT]"))
                {
                    if (extraDesirial == null || (!extraDesirial.IsDeposit || salesOrder.CustomerId <= 0))
                    {
                        receipt.Add(new LineStr($"{Store.TaxName} {salesOrder.FTaxPercent}%".PadRight(halfMaxCharPerLine) +
                        string.Format("{0}", salesOrder.FTaxAmount).PadLeft(halfMaxCharPerLine),
                        left, receiptFontSetting));
                    }
                }
                // The redeemed-points row is hidden by the [HLP] tag.
                if (salesOrder.RedeemedAmount > 0 && !printerSetting.Name.Contains("[HLP]"))
                {
                    receipt.Add(new LineStr(string.Format("{0} -{1} pts", Properties.Resources.redeemed, salesOrder.FRedeemedPoints).PadRight(halfMaxCharPerLine) +
                        string.Format("{0}", salesOrder.FRedeemedAmount).PadLeft(halfMaxCharPerLine),
                        left, receiptFontSetting));
                }
                // Rounding is printed whenever it is non-zero, including negative adjustments.
                if (salesOrder.RoundedAmount != 0)
                {
                    receipt.Add(new LineStr(Properties.Resources.rounding.PadRight(halfMaxCharPerLine) +
                        string.Format("{0}", salesOrder.FRoundedAmount).PadLeft(halfMaxCharPerLine),
                        left, receiptFontSetting));
                }
                if (salesOrder.PaymentChargeAmount > 0)
                {
                    // The label for the payment-mode surcharge is looked up by PaymentModeId. An
                    // empty or null result falls back to the generic resource label.
                    string chargeName = DataAccess.Instance.GetPaymentModeExtraChargeName(salesOrder.PaymentModeId);
                    if (chargeName == null || chargeName.Length == 0)
                    {
                        chargeName = Properties.Resources.payment_charge;
                    }
                    receipt.Add(new LineStr(string.Format("{0} {1}%", chargeName, salesOrder.FPaymentChargePercent).PadRight(halfMaxCharPerLine) +
                        string.Format("{0}", salesOrder.FPaymentChargeAmount).PadLeft(halfMaxCharPerLine),
                        left, receiptFontSetting));
                }
                receipt.Add(new LineStr(PrintLine(maxCharPerLine), HorizontalAlignment.Left, null));
                // The grand total is the only summary row in bold. It carries the currency symbol.
                receiptFontSetting = new System.Drawing.Font("Consolas", 8, System.Drawing.FontStyle.Bold);
                receipt.Add(new LineStr(Properties.Resources.grand_total +
                    string.Format("{0} {1}", salesOrder.CurrencySymbol, salesOrder.FTotalAmount).PadLeft(maxCharPerLine - Properties.Resources.grand_total.Length),
                    left, receiptFontSetting));
                // PAYMENT
                if (salesOrder.PaymentModeId > 0)
                {
                    receiptFontSetting = new System.Drawing.Font("Consolas", 8, System.Drawing.FontStyle.Regular);
                    // For PaymentModeId 1 with no second payment, the row shows TenderedAmount
                    // rather than PaymentAmount. The change row further down then relates to that
                    // figure.
                    var tpayAmount = salesOrder.PaymentAmount;
                    if (salesOrder.PaymentModeId == 1 && salesOrder.PaymentModeId2 == 0)
                    {
                        tpayAmount = salesOrder.TenderedAmount;
                    }
                    receipt.Add(new LineStr(salesOrder.PaymentModeName.PadRight(halfMaxCharPerLine) +
                        String.Format("{0} {1}", salesOrder.CurrencySymbol, NumberFormat.ToString(tpayAmount)).PadLeft(halfMaxCharPerLine),
                        left, receiptFontSetting));
                    receiptFontSetting = new System.Drawing.Font("Consolas", 8, System.Drawing.FontStyle.Regular);
                    if (salesOrder.PaymentRef != null && salesOrder.PaymentRef.Length > 0)
                    {
                        receipt.Add(new LineStr(String.Format("Ref : {0}", salesOrder.PaymentRef), left, receiptFontSetting));
                    }
                    var dueDate = salesOrder.PaymentDueDate;
                    // The due date is printed only when it is after today, so a past or default
                    // date adds nothing.
                    if (salesOrder.PaymentDueDate > DateTime.Today)
                    {
                        receipt.Add(new LineStr(String.Format("{0} : {1}", Properties.Resources.payment_due_date, salesOrder.PaymentDueDate.ToString("dd MMM yyyy")), left, receiptFontSetting));
                    }
                    // A second payment mode adds its own amount row and optional reference, in the
                    // same two-column layout.
                    if (salesOrder.PaymentModeId2 > 0)
                    {
                        receipt.Add(new LineStr(salesOrder.PaymentModeName2.PadRight(halfMaxCharPerLine) +
                            String.Format("{0} {1}", salesOrder.CurrencySymbol, NumberFormat.ToString(salesOrder.PaymentAmount2)).PadLeft(halfMaxCharPerLine),
                            left, receiptFontSetting));
                        if (salesOrder.PaymentRef2 != null && salesOrder.PaymentRef2.Length > 0)
                        {
                            receipt.Add(new LineStr(String.Format("Ref : {0}", salesOrder.PaymentRef2), left, receiptFontSetting));
                        }
                    }
                }
                // END PAYMENT
                // PAYMENT CREDIT CARD
                if (salesOrder.CreditPaymentAmount > 0 && salesOrder.CreditPayments != null)
                {
                    // Each credit payment row is followed by a date row. That date is always the
                    // order's PaymentDate, not a date per payment.
                    foreach (var item in salesOrder.CreditPayments)
                    {
                        receipt.Add(new LineStr(item.PaymentModeName.PadRight(halfMaxCharPerLine) +
                            String.Format("{0} {1}", salesOrder.CurrencySymbol, NumberFormat.ToString(item.PaymentAmount)).PadLeft(halfMaxCharPerLine),
                            left, null));
                        receipt.Add(new LineStr(String.Format("{0} : {1}", Properties.Resources.payment_date, salesOrder.PaymentDate.ToString("dd MMM yyyy")),
                            left, receiptFontSetting));
                    }
                    // The outstanding amount is the total minus what has been paid on credit. For
                    // example, 100,000 − 40,000 prints 60,000.
                    var diff = salesOrder.TotalAmount - salesOrder.CreditPaymentAmount;
                    receipt.Add(new LineStr(String.Format("{0}", Properties.Resources.outstanding_amount).PadRight(halfMaxCharPerLine) +
                        String.Format("{0} {1}", salesOrder.CurrencySymbol, NumberFormat.ToString(diff)).PadLeft(halfMaxCharPerLine),
                        left, receiptFontSetting));
                }
                // END PAYMENT CREDIT CARD
                if (salesOrder.ChangeAmount > 0)
                {
                    receipt.Add(new LineStr(String.Format("{0}", Properties.Resources.change_due).PadRight(halfMaxCharPerLine) +
                       String.Format("{0} {1}", salesOrder.CurrencySymbol, NumberFormat.ToString(salesOrder.ChangeAmount)).PadLeft(halfMaxCharPerLine),
                        left, receiptFontSetting));
                }

                // Holds the negation of IsDepositTransaction, so it is true for orders that are
                // not deposits. The `!!` in the tests that follow leaves this value unchanged.
                var isDepositTransaction = !salesOrder.IsDepositTransaction;
                // The per-order tax summary comes from the order's own ExtraDeserialize. When that
                // is null, the null-conditional makes the result null too.
                var isValidSummaryTax = salesOrder.ExtraDeserialize?.SummaryTax;
                // With a tax summary on a non-deposit order, a DPP row (hidden by [HTD]) and an
                // inclusive-tax row are printed, both using the two halves of the line width.
                if (isValidSummaryTax != null && !!isDepositTransaction)
                {
                    if (!printerSetting.Name.Contains("[HTD]"))
                    {
                        var DPPColString = "DPP".PadRight(halfMaxCharPerLine);
                        var DPPValString =
                            $"{salesOrder.CurrencySymbol} {NumberFormat.ToString(salesOrder.GetDPP(Store, printerSetting.Name.Contains("[NOD]"), isValidSummaryTax.IsTax11_12))}"
                            .PadLeft(halfMaxCharPerLine);
                        receipt.Add(new LineStr(DPPColString + DPPValString, left, receiptFontSetting));
                    }

                    // TaxRate is a fraction, so 0.11 prints as 11%. The included tax amount is
                    // truncated by the int cast, so 12,345.67 prints as 12,345.
                    var taxString = $"{Properties.Resources.inclusive} {Store.TaxName}" +
                                    $" {NumberFormat.ToString(isValidSummaryTax.TaxRate * 100)}%" +
                                    $" ({salesOrder.CurrencySymbol} {NumberFormat.ToString((int)isValidSummaryTax.TaxIncludedAmount)})";
                    receipt.Add(new LineStr(taxString, left, receiptFontSetting));
                }
                else if (Store.PriceTaxIncluded && salesOrder.TaxAmount == 0 && !!isDepositTransaction && !printerSetting.Name.Contains("[HTX]"))
                {
                    isDepositTransaction = !salesOrder.IsDepositTransaction;
                    isValidSummaryTax = salesOrder.ExtraDeserialize?.SummaryTax;
                    if (isValidSummaryTax != null && !!isDepositTransaction)
                    {
                        if (!printerSetting.Name.Contains("[HTD]"))
                        {
                            // This DPP row uses the printer's own column widths for the label and
                            // the amount, instead of the line width split in half.
                            var DPPColString = "DPP".PadRight(printerSetting.GetReceiptSummaryLabelCols());
                            var DPPValString =
                                $"{salesOrder.CurrencySymbol} {NumberFormat.ToString(salesOrder.GetDPP(Store, printerSetting.Name.Contains("[NOD]"), isValidSummaryTax.IsTax11_12))}"
                                .PadLeft(printerSetting.GetReceiptSummaryAmountCols());
                            receipt.Add(new LineStr(DPPColString + DPPValString, left, null));
                        }

                        var taxString = $"{Properties.Resources.inclusive} {Store.TaxName}" +
                                        $" {NumberFormat.ToString(isValidSummaryTax.TaxRate * 100)}%" +
                                        $" ({salesOrder.CurrencySymbol} {NumberFormat.ToString((int)isValidSummaryTax.TaxIncludedAmount)})";
                        receipt.Add(new LineStr(taxString, left, null));


                    }
                    else if (Store.PriceTaxIncluded && salesOrder.TaxAmount == 0 && !!isDepositTransaction)
                    {
                        // Without a tax summary, the inclusive-tax row uses the store's rate and
                        // the amount computed by GetInclusiveTaxAmount.
                        var taxString = $"{Properties.Resources.inclusive} {Store.TaxName}" +
                                        $" {NumberFormat.ToString(Store.TaxRate * 100)}%" +
                                        $" ({salesOrder.CurrencySymbol} {NumberFormat.ToString(salesOrder.GetInclusiveTaxAmount(Store))})";
                        receipt.Add(new LineStr(taxString, left, null));
                    }
                }

                // END SUMMARY

                // print no of item
                if (Store.ReceiptPrintNumberItems)
                {
                    // The item count is the sum of Qty over the active items, not the number of
                    // rows. For example, three rows with quantities 2, 1 and 1 print 4.
                    var noOfItems = $"{Properties.Resources.number_of_items}: {NumberFormat.ToString(salesOrder.ActiveOrderItems.Sum(x => x.Qty))}";
                    receipt.Add(new LineStr(noOfItems, left, null));
                }

                // NOTES
                if (salesOrder.Notes != null && salesOrder.Notes.Length > 0)
                {
                    // Order notes are added as a single row, exactly as stored.
                    receipt.Add(new LineStr(salesOrder.Notes, left, receiptFontSetting));
                }

                // END NOTES

                // SHIPPNG ADDRESS

                if (salesOrder.ShippingAddress != null && salesOrder.ShippingAddress.Length > 0)
                {
                    // The shipping block appears only when an address exists. It prints the
                    // recipient and phone when known, then the address, the subdistrict, and the
                    // city and postal code.
                    receipt.Add(new LineStr( //Shipping Adress
                        $"{Properties.Resources.shipping_to} :",
                        left, receiptFontSetting));
                    if (salesOrder.ShippingTo != null && salesOrder.ShippingTo.Length > 0)
                    {
                        if (salesOrder.ShippingPhone != null && salesOrder.ShippingPhone.Length > 0)
                        {
                            receipt.Add(new LineStr( //Shipping Adress
                                $"{salesOrder.ShippingTo} ({salesOrder.ShippingPhone})",
                                left, receiptFontSetting));
                        }
                        else
                        {
                            receipt.Add(new LineStr( //Shipping Adress
                                $"{salesOrder.ShippingTo}",
                                left, receiptFontSetting));
                        }
                    }
                    receipt.Add(new LineStr( //Shipping Adress
                        $"{salesOrder.ShippingAddress}",
                        left, receiptFontSetting));
                    if (salesOrder.ShippingSubdistrictName != null && salesOrder.ShippingSubdistrictName.Length > 0)
                    {
                        receipt.Add(new LineStr($"{salesOrder.ShippingSubdistrictName}",
                            left, receiptFontSetting));
                    }
                    // City and postal code are joined with no separator, so "Metro" plus "12345"
                    // becomes "Metro12345". The row is added even when both are empty.
                    _cityName = "";
                    if (salesOrder.ShippingCityName != null && salesOrder.ShippingCityName.Length > 0)
                    {
                        _cityName = $"{salesOrder.ShippingCityName}";
                    }
                    if (salesOrder.ShippingPostalCode != null && salesOrder.ShippingPostalCode.Length > 0)
                    {
                        _cityName += $"{salesOrder.ShippingPostalCode}";
                    }
                    receipt.Add(new LineStr($"{_cityName}",
                        left, receiptFontSetting));
                }

                // END SHIPPING ADDRESS

                // LOYALTY DETAIL
                if (Store.WithLpoint && salesOrder.CustomerId > 0)
                {
                    // The loyalty rows need Store.WithLpoint, a customer with a positive id, and
                    // non-zero beginning or balance points. The redeemed row is added only when
                    // points were redeemed.
                    if (salesOrder.BeginningPoints > 0 || salesOrder.BalancePoints > 0)
                    {
                        receipt.Add(new LineStr(string.Format("{0}", Properties.Resources.beginning_points).PadRight(halfMaxCharPerLine) +
                            string.Format("{0}", NumberFormat.ToString(salesOrder.BeginningPoints)).PadLeft(halfMaxCharPerLine),
                            left, receiptFontSetting));
                        receipt.Add(new LineStr(string.Format("{0}", Properties.Resources.earned_points).PadRight(halfMaxCharPerLine) +
                                string.Format("{0}", NumberFormat.ToString(salesOrder.EarnedPoints)).PadLeft(halfMaxCharPerLine),
                                left, receiptFontSetting));
                        if (salesOrder.RedeemedPoints > 0)
                        {
                            receipt.Add(new LineStr(string.Format("{0}", Properties.Resources.redeemed_points).PadRight(halfMaxCharPerLine) +
                                string.Format("{0}", NumberFormat.ToString(salesOrder.RedeemedPoints)).PadLeft(halfMaxCharPerLine),
                                left, receiptFontSetting));
                        }
                        receipt.Add(new LineStr(string.Format("{0}", Properties.Resources.total_points).PadRight(halfMaxCharPerLine) +
                                string.Format("{0}", NumberFormat.ToString(salesOrder.BalancePoints)).PadLeft(halfMaxCharPerLine),
                                left, receiptFontSetting));
                    }
                }
                // END LOYALTY DETAIL
                receipt.Add(new LineStr("", HorizontalAlignment.Left, null));

                // Service charge is included in prices here, so the total is split back out. For a
                // total of 110,000 at rate 0.10, the base is 100,000, the service charge is
                // 10,000, and the label shows floor(10) = 10%.
                if (Store.PriceServiceChargeIncluded && Store.ServiceChargeNoFlag > 0)
                {

                    var mTotalInclusive = salesOrder.TotalAmount / (1 + Store.ServiceChargeNoFlag);
                    var mTotalService = salesOrder.TotalAmount - mTotalInclusive;

                    var sChargeColString = ($"{Properties.Resources.service_charge_include_text} " +
                        $"{$"{NumberFormat.ToString(Math.Floor(Store.ServiceChargeNoFlag * 100))}%"}").PadRight(halfMaxCharPerLine);
                    // A space is appended to the amount before it is right-aligned, so the figure
                    // ends one column short of the edge.
                    var sChargeValString = $"{salesOrder.CurrencySymbol} {NumberFormat.ToString(Math.Floor(mTotalService))}{$" "}".PadLeft(halfMaxCharPerLine);
                    receipt.Add(new LineStr(sChargeColString + sChargeValString, left, receiptFontSetting));
                    receipt.Add(new LineStr("", HorizontalAlignment.Left, null));
                }

                // TRACK SERVER
                if (Store.TrackServer || salesOrder.ServeById != salesOrder.CashierId)
                {
                    // The served-by row appears when server tracking is on, or whenever the server
                    // differs from the cashier.
                    receipt.Add(new LineStr(String.Format("{0} : {1}", Properties.Resources.served_by, salesOrder.ServeByName),
                    left, receiptFontSetting));
                    receipt.Add(new LineStr("", HorizontalAlignment.Left, null));
                }
                // END TRACK SERVER
                // FOOTER
                if (Store.ReceiptFooter != null && Store.ReceiptFooter.Length > 0)
                {
                    // From here on, the footer rows carry Center alignment on top of being padded
                    // to the center by CreateCenteredString.
                    left = HorizontalAlignment.Center;
                    foreach (var line in Store.ReceiptFooter.Split('\n'))
                    {
                        receipt.Add(new LineStr(CreateCenteredString(line, maxCharPerLine), left, receiptFontSetting));
                        receipt.Add(new LineStr("", HorizontalAlignment.Left, null));
                    }
                }
                // END FOOTER

                if (!printerSetting.Name.Contains("[-T3]"))
                {
                    // Unless the name has [-T3], two blank rows and a "." are added at the end.
                    // The dot makes the last fed line non-empty.
                    receipt.Add(new LineStr("", HorizontalAlignment.Left, null));
                    receipt.Add(new LineStr("", HorizontalAlignment.Left, null));
                    receipt.Add(new LineStr(".", HorizontalAlignment.Left, null));
                }

                // [-T3] does not contain the substring "[T3]". So no tag gives one feed group,
                // [T3] gives two, and [-T3] alone gives none.
                if (printerSetting.Name.Contains("[T3]"))
                {
                    receipt.Add(new LineStr("", HorizontalAlignment.Left, null));
                    receipt.Add(new LineStr("", HorizontalAlignment.Left, null));
                    receipt.Add(new LineStr(".", HorizontalAlignment.Left, null));
                }

                return receipt.ToArray();
            }
            catch (PosControlException)
            {
                // A POS device exception stops the build, and the receipt is returned as far as it
                // got.
                return receipt.ToArray();
            }
            catch (Exception)
            {
                // Any other exception also returns the partial receipt. The caller cannot tell a
                // partial receipt from a complete one.
                return receipt.ToArray();
            }
        }
    }
}
