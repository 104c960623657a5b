/*
 * Builds the text of three printouts for point-of-sale printers: a per-item label, a kitchen
 * ticket and a table-change slip. The label and kitchen builders return LineStr arrays, with one
 * entry per printed row carrying its alignment and, where given, a font. The table-change builder
 * returns one string with formatting codes embedded for either an OPOS device or a raw printer.
 * Row width comes from the MaxCharPerLine setting and the printer's column count, and the shared
 * Store settings switch content on and off. Long names are wrapped into at most two rows, and some
 * wraps move CJK characters onto the second row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows;
using Microsoft.PointOfService;
using MelbeZa.Helper;
using MelbeZa.Model;
using MelbeZa.Model.db;
using MelbeZa.Properties;
using FontStyle = System.Drawing.FontStyle;


namespace MelbeZa.ViewModel
{
    public abstract partial class ViewModelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Builds the rows of one item label, noi of nos for the order. The rows are the count, the
        /// customer, the item name, notes, combo parts and a print-time stamp. Any exception is
        /// swallowed and the rows built so far are returned, so a failure yields a shorter label
        /// rather than an error.
        /// </summary>
        LineStr[] PrintLabelDataArr(PrinterSetting printerSetting, string customerName, SalesOrderItemModified orderItem, int noi, int nos)
        {

            var lineStr = new List<LineStr>();
            var align = HorizontalAlignment.Left;
            // MaxCharPerLine from application settings sets the wrap and padding width of every
            // row here, whatever printer is passed.
            var maxCharPerLine = Properties.Settings.Default.MaxCharPerLine;
            var fontLine = new Font("Consolas", 9, FontStyle.Regular);

            try
            {
                // Every row below that passes fontLine uses 8-point Consolas. Rows built without a
                // font take whatever LineStr uses by default.
                fontLine = new Font("Consolas", 8, FontStyle.Regular);

                // The count is right-aligned by padding "No:" to the remaining width. With
                // MaxCharPerLine 32 and item 2 of 5, "2/5" is 3 characters, so "No:" is padded to
                // 29 and the row is exactly 32 wide.
                string strNOS = string.Format("{0}/{1}", noi.ToString(), nos);
                lineStr.Add(new LineStr(string.Format("{0}{1}", "No:".PadRight(maxCharPerLine - strNOS.Length), strNOS), align, fontLine));
                lineStr.Add(new LineStr(string.Format("{0}{1}", "Customer : ", customerName), align, fontLine));

                if (orderItem.ItemVariantName != null && orderItem.ItemVariantName.Length > 0)
                {
                    // Name and variant share one text, "Name - Variant". It is cut at
                    // MaxCharPerLine, the next MaxCharPerLine characters go to a second row
                    // indented by three spaces, and anything past twice the width is dropped. With
                    // width 32, a 40-character text prints as 32 characters, then three spaces
                    // plus the last 8.
                    var lineStr1 = string.Format(string.Format("{0} - {1}", orderItem.ItemName, orderItem.ItemVariantName));

                    var str1_part1 = lineStr1.Substring(0, Math.Min(maxCharPerLine, lineStr1.Length));
                    var str1_part2 = lineStr1.Length > maxCharPerLine ? lineStr1.Substring(maxCharPerLine, Math.Min(maxCharPerLine, lineStr1.Length - maxCharPerLine)) : "";
                    str1_part2 = new string(' ', 3) + str1_part2;

                    if (lineStr1.Length > maxCharPerLine)
                    {
                        lineStr.Add(new LineStr(str1_part1, align, fontLine));
                        lineStr.Add(new LineStr(str1_part2, align, fontLine));
                    }
                    else
                    {
                        // A text that fits on one row is added without a font argument, unlike the
                        // wrapped rows.
                        lineStr.Add(new LineStr(str1_part1, align));
                    }
                }
                else
                {
                    // The same two-row cut as above is applied to the item name alone.
                    var lineStr1 = string.Format("{0}", orderItem.ItemName);

                    var str1_part1 = lineStr1.Substring(0, Math.Min(maxCharPerLine, lineStr1.Length));
                    var str1_part2 = lineStr1.Length > maxCharPerLine ? lineStr1.Substring(maxCharPerLine, Math.Min(maxCharPerLine, lineStr1.Length - maxCharPerLine)) : "";
                    str1_part2 = new string(' ', 3) + str1_part2;

                    if (lineStr1.Length > maxCharPerLine)
                    {
                        lineStr.Add(new LineStr(str1_part1, align, fontLine));
                        lineStr.Add(new LineStr(str1_part2, align, fontLine));
                    }
                    else
                    {
                        lineStr.Add(new LineStr(str1_part1, align));
                    }
                }

                // Notes print outside restaurant mode, and in it only when ReceiptPrintItemNotes
                // is on.
                if (!Store.RestoMode || Store.ReceiptPrintItemNotes)
                {
                    if (orderItem.Note != null && orderItem.Note.Length > 0)
                    {
                        // Each line of a multi-line note becomes its own left-aligned row,
                        // prefixed with three spaces and "**".
                        var splI = orderItem.Note.Split('\n');
                        foreach (var si in splI)
                        {
                            lineStr.Add(new LineStr(string.Format("{0}**{1}", new string(' ', 3), si, align, fontLine), HorizontalAlignment.Left));
                        }
                    }
                }

                // Combo contents print unless ReceiptHideComboItems is set. Each part reads "
                // {qty}x {name}", with the quantity formatted by NumberFormat.ToString3.
                if (!Store.ReceiptHideComboItems && orderItem.OrderItemProducts != null && orderItem.OrderItemProducts.Count > 0)
                {
                    foreach (var orderItemProduct in orderItem.OrderItemProducts)
                    {
                        string printItemName = "";

                        printItemName = string.Format("   {0}x {1}", NumberFormat.ToString3(orderItemProduct.Qty), orderItemProduct.ItemName);

                        // Characters in the CJK Unified Ideographs block (U+4E00 to U+9FFF) are
                        // collected in their original order, so that a long row can move them to a
                        // row of their own.
                        string chainese = new string((printItemName).ToArray().Where(c => c >= 0x4E00 && c <= 0x9FFF).ToArray());
                        int chaineseCount = chainese.Length;

                        var str1_part1 = printItemName.Substring(0, Math.Min(maxCharPerLine, printItemName.Length));
                        var str1_part2 = printItemName.Length > maxCharPerLine ? printItemName.Substring(maxCharPerLine, Math.Min(maxCharPerLine, printItemName.Length - maxCharPerLine)) : "";
                        str1_part2 = new string(' ', 6) + str1_part2;

                        // When a part row reaches the width, the first row keeps the first Length
                        // minus CJK-count characters, capped at the width. The second row is six
                        // spaces plus the CJK characters, replacing the plain cut computed above.
                        // With width 18 and "   2x Fried Rice " (17 characters) followed by two
                        // CJK characters, the length 19 splits into the 17 Latin characters and a
                        // row of six spaces plus the two CJK ones. A row with no CJK characters
                        // gets a second row of spaces only.
                        if (printItemName.Length >= maxCharPerLine)
                        {
                            str1_part1 = printItemName.Substring(0, Math.Min(maxCharPerLine, printItemName.Length - chaineseCount));
                            str1_part2 = new string(' ', 6) + chainese;

                            lineStr.Add(new LineStr(str1_part1, align, fontLine));
                            lineStr.Add(new LineStr(str1_part2, align, fontLine));
                        }
                        else
                        {
                            // A part row shorter than the width prints whole on one row.
                            lineStr.Add(new LineStr(str1_part1, align, fontLine));
                        }


                    }
                }


                // A blank row, then the time of printing (not the order time) as "dd MMM yyyy
                // HH:mm", then a trailing blank row close the label.
                lineStr.Add(new LineStr("", align, fontLine));
                lineStr.Add(new LineStr(DateTime.Now.ToString("dd MMM yyyy HH:mm"), align, fontLine));
                lineStr.Add(new LineStr("", align, fontLine));


                return lineStr.ToArray();
            }
            catch (PosControlException)
            {
            }
            catch (Exception)
            {
            }

            return lineStr.ToArray();
        }

        /// <summary>
        /// Builds the lines of a kitchen ticket: heading, store and header rows, then each active
        /// item with its variant, notes, combo contents and add-ons. Exceptions are passed on to
        /// the caller, so a partial ticket is never returned.
        /// </summary>
        LineStr[] PrintKitchenDataArr(PrinterSetting printerSetting, SalesOrder salesOrder, bool isAdditional, bool isCancelled, bool isReprint)
        {

            var lineStr = new List<LineStr>();
            var align = HorizontalAlignment.Left;
            // As in the label, text rows are sized by MaxCharPerLine, while the rule below uses
            // the printer's NumberCols.
            var maxCharPerLine = Properties.Settings.Default.MaxCharPerLine;
            var fontLine = new Font("Consolas", 9, FontStyle.Regular);

            try
            {
                // This rule of NumberCols dashes is printed under the header rows.
                var line = new StringBuilder();
                for (int j = 0; j < printerSetting.NumberCols; j++)
                {
                    line.Append("-");
                }

                // Exactly one heading is chosen, in the order additional, cancelled, reprint, new
                // order. The reprint and new-order headings, and the store name below, are skipped
                // unless they are shorter than MaxCharPerLine. The additional and cancelled
                // headings are always added.
                if (isAdditional)
                {
                    lineStr.Add(new LineStr(CreateCenteredString(Resources.additionals, maxCharPerLine), align, fontLine));
                }
                else if (isCancelled)
                {
                    lineStr.Add(new LineStr(CreateCenteredString(Resources.cancelled, maxCharPerLine), align, fontLine));
                }
                else if (isReprint)
                {
                    // The reprint heading is the new-order text followed by " (R)".
                    var lineStr1 = string.Format("{0} (R)", Properties.Resources.new_order);
                    if (lineStr1.Length < maxCharPerLine)
                        lineStr.Add(new LineStr(CreateCenteredString(lineStr1, maxCharPerLine), align, fontLine));
                }
                else
                {
                    if (Properties.Resources.new_order.Length < maxCharPerLine)
                        lineStr.Add(new LineStr(CreateCenteredString(Properties.Resources.new_order, maxCharPerLine), align, fontLine));
                }

                if (Store.Name.Length < maxCharPerLine)
                    lineStr.Add(new LineStr(CreateCenteredString(Store.Name, maxCharPerLine), align, fontLine));

                lineStr.Add(new LineStr(" "));
                // Header rows split the width into two halves of MaxCharPerLine / 2. With 32 that
                // gives 16 and 16, and an odd 33 still gives 16 and 16. Padding never truncates,
                // so a longer date or cashier runs past the width. The cashier name is upper-cased
                // after padding.
                lineStr.Add(new LineStr(Resources.sale_time.PadRight(maxCharPerLine / 2) + Resources.cashier.PadLeft(maxCharPerLine / 2), align, fontLine));
                lineStr.Add(new LineStr(salesOrder.OrderTime.ToString("MMM dd, yyyy HH:mm").PadRight(maxCharPerLine / 2) + salesOrder.CashierName.PadLeft(maxCharPerLine / 2).ToUpper(), align, fontLine));


                // The customer row needs both a customer id above zero and a non-empty name.
                if (salesOrder.CustomerId > 0 && salesOrder.CustomerName != null && salesOrder.CustomerName.Length > 0)
                    lineStr.Add(new LineStr(string.Format("{0} : {1}", Properties.Resources.customer, salesOrder.CustomerName), align, fontLine));

                // At most one order-number row is added. In restaurant mode with guests, the right
                // half carries the guest count. Otherwise, a remark that mentions none of the
                // listed channel keywords takes the right half. Otherwise, the number prints alone
                // unless HideOrderNo is set. The first two forms print the number even when
                // HideOrderNo is set.
                if (Store.RestoMode && salesOrder.TotalGuest > 0)
                {
                    lineStr.Add(new LineStr(string.Format("#{0}", salesOrder.OrderNo).PadRight(maxCharPerLine / 2) + string.Format("{0} {1}", salesOrder.TotalGuest, Properties.Resources.guest).PadLeft(maxCharPerLine / 2), align, fontLine));
                }
                else if (salesOrder.Remark != null && salesOrder.Remark.Length > 0 && !salesOrder.Remark.Contains("DINE-IN") && !salesOrder.Remark.Contains("TAKE-AWAY") && !salesOrder.Remark.Contains("DELIVERY") && !salesOrder.Remark.Contains("GOFOOD") && !salesOrder.Remark.Contains("GRABFOOD") && !salesOrder.Remark.Contains("SHOPEEFOOD") && !salesOrder.Remark.Contains("TRAVELOKA-EATS"))
                {
                    lineStr.Add(new LineStr(string.Format("#{0}", salesOrder.OrderNo).PadRight(maxCharPerLine / 2) + salesOrder.Remark.PadLeft(maxCharPerLine / 2), align, fontLine));
                }
                else if (salesOrder.OrderNo != null && salesOrder.OrderNo.Length > 0 && !Store.HideOrderNo)
                {
                    lineStr.Add(new LineStr(string.Format("#{0}", salesOrder.OrderNo).PadRight(maxCharPerLine / 2), align));
                }


                lineStr.Add(new LineStr(line.ToString(), HorizontalAlignment.Left));

                // Status "X" adds a centered voided row under the rule.
                if (salesOrder.Status != null && salesOrder.Status.Equals("X"))
                {
                    lineStr.Add(new LineStr(CreateCenteredString(Properties.Resources.voided, maxCharPerLine), align, fontLine));
                }

                // All item rows require ActiveOrderItems to be non-null, even on additional and
                // cancelled tickets, whose items come from other collections.
                if (salesOrder.ActiveOrderItems != null)
                {

                    // The remark is printed centered in bold 8-point. The font then switches back
                    // to regular 8-point for the item rows.
                    fontLine = new Font("Consolas", 8, FontStyle.Bold);
                    lineStr.Add(new LineStr(CreateCenteredString(salesOrder.Remark, maxCharPerLine), align, fontLine));
                    lineStr.Add(new LineStr("", HorizontalAlignment.Left));

                    fontLine = new Font("Consolas", 8, FontStyle.Regular);

                    var salesOrderItemModifiedList = new List<SalesOrderItemModified>();
                    // Items are wrapped into SalesOrderItemModified so they can be grouped by
                    // ModifiedBy. ReceiptMergeQty decides whether equal items are merged before
                    // printing.
                    // The additional and cancelled tickets list the lines added or cancelled since
                    // the order was sent, as PrinterSpool's do. Every ticket keeps to the items of
                    // the printer's product groups, a combo by its parts, as CanPrintReceiptGroup
                    // and PopulateOrderItemReceiptGroupTextData read them.
                    foreach (var sOrderItem in (isAdditional ? salesOrder.AdditionalOrderItems : isCancelled ? salesOrder.CancelledOrderItems : salesOrder.GetReceiptOrderItems(Store.ReceiptMergeQty))
                        .Where(i => i.ProductComboId > 0 ? i.OrderItemProducts != null && i.OrderItemProducts.Any(p => TakesProductGroup(printerSetting, p.ProductGroupId)) : TakesProductGroup(printerSetting, i.ProductGroupId)))
                    {
                        salesOrderItemModifiedList.Add(new SalesOrderItemModified(sOrderItem));
                    }

                    // Grouping by modifier applies only on printers whose name contains "[MOD]",
                    // and only when the selected items have more than one distinct ModifiedBy. The
                    // items are then sorted by ModifiedBy so each group is contiguous. Distinct
                    // compares the raw values, while the group headers compare upper-cased ones.
                    var mixModifier = printerSetting.Name.Contains("[MOD]") && (salesOrderItemModifiedList.Select(x => x.ModifiedBy).Distinct().Count() > 1);
                    var ModifiedBy = "";
                    foreach (var orderItem in mixModifier ? salesOrderItemModifiedList.OrderBy(x => x.ModifiedBy).ToList() : salesOrderItemModifiedList)
                    {

                        // The "[NOD]" printer-name tag sets NoDecimal on each wrapped item before
                        // any of its values are formatted.
                        orderItem.NoDecimal = printerSetting.Name.Contains("[NOD]");

                        // ModifiedBy is stored and compared in upper case, with a missing name as
                        // empty, so a group header prints once per modifier.
                        if (mixModifier && ModifiedBy != (orderItem.ModifiedBy?.ToUpper() ?? ""))
                        {
                            lineStr.Add(new LineStr(PrintLine(printerSetting.NumberCols), HorizontalAlignment.Left));
                            ModifiedBy = orderItem.ModifiedBy?.ToUpper() ?? "";

                            // The header centers the modifier name within NumberCols. With 32
                            // columns and a 4-character name, space is 14. The quantity shown is
                            // that of the first item in the group, and the row is then left-padded
                            // to GetReceiptCompactQtyCols.
                            int space = (printerSetting.NumberCols - ModifiedBy.Length) / 2;
                            string PadLeft = "".PadLeft(space);

                            lineStr.Add(new LineStr(string.Format("{0}{1}x {2}", PadLeft, NumberFormat.ToString(orderItem.Qty), ModifiedBy).PadLeft(printerSetting.GetReceiptCompactQtyCols()), align, fontLine));
                        }

                        if (orderItem.ItemVariantName != null && orderItem.ItemVariantName.Length > 0)
                        {
                            // With a variant, the row reads "{Qty}x {ItemName}" and is cut into
                            // two rows as in the label. A "   - Variant" row and a spacer row
                            // follow.
                            var lineStr1 = string.Format(string.Format("{0}x {1}", orderItem.Qty, orderItem.ItemName));

                            var str1_part1 = lineStr1.Substring(0, Math.Min(maxCharPerLine, lineStr1.Length));
                            var str1_part2 = lineStr1.Length > maxCharPerLine ? lineStr1.Substring(maxCharPerLine, Math.Min(maxCharPerLine, lineStr1.Length - maxCharPerLine)) : "";
                            str1_part2 = new string(' ', 3) + str1_part2;

                            if (lineStr1.Length > maxCharPerLine)
                            {
                                lineStr.Add(new LineStr(str1_part1, align, fontLine));
                                lineStr.Add(new LineStr(str1_part2, align, fontLine));
                            }
                            else
                            {
                                lineStr.Add(new LineStr(str1_part1, align));
                            }

                            lineStr.Add(new LineStr(string.Format("   - {0}", orderItem.ItemVariantName), align, fontLine));

                            lineStr.Add(new LineStr("", align, fontLine)); // jarak setiap item
                        }
                        else
                        {
                            // Without a variant, a combo item prints only its name, with no
                            // quantity and no spacer row. Its parts and their closing blank row
                            // follow below.
                            var lineStr1 = string.Format("{0}x {1}", orderItem.Qty, orderItem.ItemName);

                            var str1_part1 = lineStr1.Substring(0, Math.Min(maxCharPerLine, lineStr1.Length));
                            var str1_part2 = lineStr1.Length > maxCharPerLine ? lineStr1.Substring(maxCharPerLine, Math.Min(maxCharPerLine, lineStr1.Length - maxCharPerLine)) : "";

                            if (orderItem.ProductComboId > 0)
                            {
                                lineStr.Add(new LineStr(orderItem.ItemName, align, fontLine));
                            }
                            else
                            {
                                string chainese = new string((lineStr1).ToArray().Where(c => c >= 0x4E00 && c <= 0x9FFF).ToArray());
                                int chaineseCount = chainese.Length;
                                // Single items split four characters before the width, so with
                                // width 32 a 28-character row already splits. The first row keeps
                                // the first Length minus CJK-count characters, capped at the
                                // width. The second row is three spaces plus the CJK characters,
                                // and it holds only spaces when there are none.
                                if (lineStr1.Length + 4 >= maxCharPerLine)
                                {
                                    str1_part1 = lineStr1.Substring(0, Math.Min(maxCharPerLine, lineStr1.Length - chaineseCount));
                                    str1_part2 = new string(' ', 3) + chainese;

                                    lineStr.Add(new LineStr(str1_part1, align, fontLine));
                                    lineStr.Add(new LineStr(str1_part2, align, fontLine));
                                }
                                else
                                {
                                    lineStr.Add(new LineStr(str1_part1, align, fontLine));
                                }


                                lineStr.Add(new LineStr("", align, fontLine)); // jarak setiap item
                            }
                        }



                        // The same gate as for label notes applies here.
                        if (!Store.RestoMode || Store.ReceiptPrintItemNotes)
                        {
                            if (orderItem.Note != null && orderItem.Note.Length > 0)
                            {
                                // When the item's voucher code is "BX", the voucher name is
                                // printed in place of the note; otherwise the note itself is
                                // printed. Both cases need a non-empty note, and each printed line
                                // is followed by a blank row.
                                var itemVoucherName = "";
                                if (!string.IsNullOrEmpty(orderItem.ExtraDeserialize.DiscountVoucherCode) && orderItem.ExtraDeserialize.DiscountVoucherCode == "BX")
                                {

                                    itemVoucherName = orderItem.ExtraDeserialize.DiscountVoucherName;

                                }
                                else
                                {
                                    itemVoucherName = orderItem.Note;
                                }

                                var splI = itemVoucherName.Split('\n');

                                

                                foreach (var si in splI)
                                {
                                    lineStr.Add(new LineStr(string.Format("{0}**{1}", new string(' ', 3), si, align, fontLine), HorizontalAlignment.Left));

                                    lineStr.Add(new LineStr("", align, fontLine));
                                }
                            }
                        }

                        // Only combo parts in this printer's product groups are printed, using the
                        // same CJK split as the label. One blank row closes the list.
                        if (!Store.ReceiptHideComboItems && orderItem.OrderItemProducts != null && orderItem.OrderItemProducts.Count > 0)
                        {
                            foreach (var orderItemProduct in orderItem.OrderItemProducts.Where(p => TakesProductGroup(printerSetting, p.ProductGroupId)))
                            {
                                string printItemName = "";

                                printItemName = string.Format("   {0}x {1}", NumberFormat.ToString3(orderItemProduct.Qty), orderItemProduct.ItemName);

                                string chainese = new string((printItemName).ToArray().Where(c => c >= 0x4E00 && c <= 0x9FFF).ToArray());
                                int chaineseCount = chainese.Length;

                                var str1_part1 = printItemName.Substring(0, Math.Min(maxCharPerLine, printItemName.Length));
                                var str1_part2 = printItemName.Length > maxCharPerLine ? printItemName.Substring(maxCharPerLine, Math.Min(maxCharPerLine, printItemName.Length - maxCharPerLine)) : "";
                                str1_part2 = new string(' ', 6) + str1_part2;

                                if (printItemName.Length >= maxCharPerLine)
                                {
                                    str1_part1 = printItemName.Substring(0, Math.Min(maxCharPerLine, printItemName.Length - chaineseCount));
                                    str1_part2 = new string(' ', 6) + chainese;

                                    lineStr.Add(new LineStr(str1_part1, align, fontLine));
                                    lineStr.Add(new LineStr(str1_part2, align, fontLine));
                                }
                                else
                                {
                                    lineStr.Add(new LineStr(str1_part1, align, fontLine));
                                }


                            }

                            lineStr.Add(new LineStr("", HorizontalAlignment.Left));
                        }

                        // Each add-on prints as a price column followed by a quantity-and-name
                        // column. On a printer whose name contains "AXQ", the add-on quantity is
                        // multiplied by the item quantity cast to int. So 2 per item at 3 items
                        // prints x6, while an item quantity of 1.5 counts as 1.
                        if (orderItem.OrderItemAddons != null && orderItem.OrderItemAddons.Count > 0)
                        {
                            foreach (var orderItemAddon in orderItem.OrderItemAddons)
                            {
                                var qty = NumberFormat.ToString3(printerSetting.Name.Contains("AXQ") ? orderItemAddon.Qty * (int)orderItem.Qty : orderItemAddon.Qty);

                                lineStr.Add(new LineStr(string.Format("+{0} ", orderItemAddon.FPrice).PadLeft(printerSetting.GetReceiptItemPriceCols())
                                    + string.Format("x{0} {1}", qty, orderItemAddon.Name).PadRight(printerSetting.GetReceiptItemQtyAmountCols()), align, fontLine));

                            }
                            // One blank row follows an item's add-on list.
                            lineStr.Add(new LineStr("", HorizontalAlignment.Left));
                        }
                    }


                }

                return lineStr.ToArray();
            }
            catch (PosControlException)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Returns a rule of NumberCols dashes as a string. PrintKitchenDataArr uses it above each
        /// modifier group. A count of zero gives an empty string.
        /// </summary>
        private string PrintLine(int NumberCols)
        {

            return "".PadLeft(NumberCols, '-');

        }

        /// <summary>
        /// Appends a rule of NumberCols dashes and a newline to the builder in place.
        /// </summary>
        void PrintLine(ref StringBuilder printString, PrinterSetting printerSetting)
        {
            for (int j = 0; j < printerSetting.NumberCols; j++)
            {
                printString.Append("-");
            }

            printString.Append("\n");
        }

        /// <summary>
        /// Prefixes the text with (NumberCols - length) / 2 spaces, so 32 columns and a 5-character
        /// text give 13 spaces. A text wider than the columns gives a negative count, which
        /// PrintFill treats as no padding. No newline is appended.
        /// </summary>
        void PrintCenter(ref StringBuilder printString, string text, PrinterSetting printerSetting)
        {
            PrintFill(ref printString, (printerSetting.NumberCols - text.Length) / 2, " ");
            printString.Append(text);
        }

        /// <summary>
        /// Appends fill col times. A col of zero or less appends nothing.
        /// </summary>
        void PrintFill(ref StringBuilder printString, int col, string fill)
        {
            for (int i = 0; i < col; i++)
            {
                printString.Append(fill);
            }
        }

        /// <summary>
        /// Builds the table-change slip as one string: an optional title, time and cashier,
        /// customer, an order number with a queue or guest column, a rule, and the table message.
        /// isOPOS selects OPOS escape sequences; otherwise raw control codes are written at the
        /// same points. Any exception returns an empty string.
        /// </summary>
        public String PrintSwitchTableData(PrinterSetting printerSetting, SalesOrder salesOrder, bool isOPOS, string to)
        {
            try
            {
                var printString = new StringBuilder();

                if (isOPOS)
                {
                    // NoFormat suppresses the OPOS reset and alignment codes here and below. It
                    // does not suppress the emphasis codes or the final sequence appended after
                    // the feed lines.
                    if (!printerSetting.NoFormat)
                    {
                        printString.Append("\u001B|N");
                        printString.Append("\u001B|cA");
                    }
                }
                else
                {
                    printString.Append("\u001B!\0\r\u001Bc6\u0001\u001BR3\r\n");
                    printString.Append("\u001Ba1");
                }

                // The change-table title prints only when the store has a receipt header, and its
                // emphasis is skipped when PrintKitchenNormalFont is set. The two newlines after
                // it are written either way.
                if (Store.ReceiptHeader != null && Store.ReceiptHeader.Length > 0)
                {
                    if (!Store.PrintKitchenNormalFont)
                    {
                        if (isOPOS)
                        {
                            printString.Append("\u001B|bC");
                        }
                        else
                        {
                            printString.Append("\u001BEG");
                        }
                    }
                    printString.Append(Properties.Resources.change_table);
                }

                printString.Append("\n\n");

                if (isOPOS)
                {
                    if (!printerSetting.NoFormat)
                    {
                        printString.Append("\u001B|N");
                    }
                }
                else
                {
                    printString.Append("\u001Ba0");
                }

                // Printers under 32 columns stack the time and cashier on separate lines. Wider
                // ones put the labels and values into the left and right header columns.
                if (printerSetting.NumberCols < 32)
                {
                    printString.Append(salesOrder.OrderTime.ToString("MMM dd, yyyy HH:mm"));
                    printString.Append("\n");
                    printString.Append(salesOrder.CashierName.ToUpper());
                }
                else
                {
                    printString.Append(Properties.Resources.sale_time.PadRight(printerSetting.GetReceiptHeaderLeftCols()));
                    printString.Append(Properties.Resources.cashier.PadLeft(printerSetting.GetReceiptHeaderRightCols()));

                    printString.Append("\n");
                    printString.Append(salesOrder.OrderTime.ToString("MMM dd, yyyy HH:mm").PadRight(printerSetting.GetReceiptHeaderLeftCols()));
                    printString.Append(salesOrder.CashierName.ToUpper().PadLeft(printerSetting.GetReceiptHeaderRightCols()));
                }

                printString.Append("\n\n");

                if (salesOrder.CustomerName != null && salesOrder.CustomerName.Length > 0)
                {

                    printString.Append(string.Format("{0} : {1}", Properties.Resources.customer, salesOrder.CustomerName));
                    printString.Append("\n\n");
                }

                // On a narrow printer the order number takes its own line, so the right-hand value
                // below starts a new line. On a wide one the number fills the left column, which
                // is left blank when there is no number or it is hidden.
                if (salesOrder.OrderNo != null && salesOrder.OrderNo.Length > 0 && !Store.HideOrderNo)
                {
                    if (printerSetting.NumberCols < 32)
                    {
                        printString.Append(string.Format("#{0}", salesOrder.OrderNo));
                        printString.Append("\n");
                    }
                    else
                    {
                        printString.Append(string.Format("#{0}", salesOrder.OrderNo).PadRight(printerSetting.GetReceiptHeaderLeftCols()));
                    }
                }
                else
                {
                    printString.Append("".PadRight(printerSetting.GetReceiptHeaderLeftCols()));
                }

                // The right column shows the queue number when it is above zero. Otherwise it
                // shows the guest count in restaurant mode, and then a remark free of the channel
                // keywords; both can be appended, one after the other.
                if (salesOrder.QueueSeq > 0)
                {
                    printString.Append(string.Format("{0}", salesOrder.QueueSeq).PadLeft(printerSetting.GetReceiptHeaderRightCols()));
                }
                else
                {

                    if (Store.RestoMode && salesOrder.TotalGuest > 0)
                    {
                        printString.Append(string.Format("{0} {1}", salesOrder.TotalGuest, Properties.Resources.guest).PadLeft(printerSetting.GetReceiptHeaderRightCols()));
                    }
                    if (salesOrder.Remark != null && salesOrder.Remark.Length > 0 && !salesOrder.Remark.Contains("DINE-IN") && !salesOrder.Remark.Contains("TAKE-AWAY") && !salesOrder.Remark.Contains("DELIVERY") && !salesOrder.Remark.Contains("GOFOOD") && !salesOrder.Remark.Contains("GRABFOOD") && !salesOrder.Remark.Contains("SHOPEEFOOD") && !salesOrder.Remark.Contains("TRAVELOKA-EATS"))
                    {
                        printString.Append(salesOrder.Remark.PadLeft(printerSetting.GetReceiptHeaderRightCols()));
                    }
                }

                printString.Append("\n");


                // A rule of NumberCols dashes separates the header from the table message.
                for (int j = 0; j < printerSetting.NumberCols; j++)
                {
                    printString.Append("-");
                }

                printString.Append("\n");

                // The table message is centered and emphasized the same way as the title.
                // Formatting is then reset to normal and left alignment.
                if (isOPOS)
                {
                    if (!printerSetting.NoFormat)
                    {
                        printString.Append("\u001B|cA");
                    }
                }
                else
                {
                    printString.Append("\u001Ba1");
                }

                if (!Store.PrintKitchenNormalFont)
                {
                    if (isOPOS)
                    {
                        printString.Append("\u001B|bC");
                    }
                    else
                    {
                        printString.Append("\u001BEG");
                    }
                }

                // The resource string is a format that takes the order's current table number and
                // the destination passed as to.
                printString.Append(string.Format(Properties.Resources.changes_table, salesOrder.TableNo, to));

                if (isOPOS)
                {
                    if (!printerSetting.NoFormat)
                    {
                        printString.Append("\u001B|N");
                    }
                }
                else
                {
                    printString.Append("\u001B!\0");
                    printString.Append("\u001Ba0");
                }

                // Three feed lines, plus three more on printers named with "[T3]", end the slip.
                // With OPOS, one final escape sequence is appended after them.
                printString.Append("\n");
                printString.Append("\n");
                printString.Append("\n");

                if (printerSetting.Name.Contains("[T3]")) // kitchen printer, print 3x agar ada jarak ke potongan
                {
                    printString.Append("\n");
                    printString.Append("\n");
                    printString.Append("\n");
                }

                if (isOPOS)
                {
                    printString.Append("\u001B|fP");
                }
                return printString.ToString();


            }
            catch (PosControlException)
            {
            }
            catch (Exception)
            {
            }

            return "";
        }
    }
}
