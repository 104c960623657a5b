/*
 * Draws a full sales receipt onto one GDI+ print page and returns the height it used, or 0 if
 * drawing throws. The method repeats the whole layout once per copy. A single running y offset
 * moves down one row after each drawn line, so copies stack on the same page. Tokens in the
 * printer setting's name change the output: [CHN] sets font sizes, [NOD] turns on NoDecimal, [MOD]
 * groups items by modifier, AXQ scales add-on quantities, and [HTX]/[HTD] hide tax lines. Column
 * widths come from the printer setting's helper methods. The final y sets the custom paper height.
 */
using MelbeZa.Data;
using MelbeZa.Helper;
using MelbeZa.Model;
using MelbeZa.Model.db;
using MelbeZa.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Text;

namespace MelbeZa.ViewModel
{
    public abstract partial class ViewModelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Expects e.Graphics to be the page being printed. Fields of salesOrder are read as set
        /// elsewhere, except NoDecimal, which this method overwrites. The return value is the total
        /// vertical extent drawn for all copies together. It equals the height given to the paper
        /// size.
        /// </summary>
        private int PrintDrawingReceipt(PrinterSetting printerSetting, SalesOrder salesOrder, bool isCheckOrder, int printCopies, bool isReprint, PrintPageEventArgs e)
        {
            // One catch covers the whole layout, so an exception in any row ends drawing part-way.
            // The page keeps whatever was already drawn, and the method reports 0 instead of a
            // height.
            try
            {
                // Only regularFontSmall is used for most rows. regularFont draws only the voided
                // banner.
                var regularFont = new Font("Consolas", 12, FontStyle.Regular);
                var regularFontSmall = new Font("Consolas", 9, FontStyle.Regular);
                var regularBoldFont = new Font("Consolas", 9, FontStyle.Regular);
                // Row pitch is fixed at 14 whatever the font size. With [CHN] the small font grows
                // from 9 to 10 pt but rows stay 14 apart.
                int lineHeight = 14;
                // y starts at the top edge and is never reset between copies. The second copy
                // therefore begins below the first.
                var y = 0;
                // x holds a column count, not a position. Each centred DrawString multiplies it by
                // 5 to get the horizontal offset.
                int x = 0;
                // maxItemNameLength is a class field, so the value from this printer setting stays
                // set after the call returns. The item-name wrapping calls below use
                // maxItemNameLength + 3 as their width.
                maxItemNameLength = printerSetting.GetMaxLength();
                // A printer whose name contains [CHN] gets 10 pt small and bold fonts instead of 9
                // pt.
                if (printerSetting.Name.Contains("[CHN]"))
                {
                    regularFont = new Font("Consolas", 12, FontStyle.Regular);
                    regularFontSmall = new Font("Consolas", 10, FontStyle.Regular);
                    regularBoldFont = new Font("Consolas", 10, FontStyle.Regular);
                }
                // This writes to the passed-in order, so NoDecimal stays as this printer's [NOD]
                // flag after printing. Each order item gets the same flag further down.
                salesOrder.NoDecimal = printerSetting.Name.Contains("[NOD]");

                // Builds a dash rule exactly NumberCols characters wide, reused for every
                // separator row. For example, 32 columns gives 32 dashes. With NumberCols 0 the
                // rule is an empty string but still takes a row.
                var lineBuilder = new StringBuilder();
                for (int l = 0; l < printerSetting.NumberCols; l++)
                {
                    lineBuilder.Append("-");
                }

                // Copies are numbered from 1, so printCopies of 0 or less draws nothing and
                // returns 0 after setting the paper height.
                for (int i = 1; i <= printCopies; i++)
                {
                    //repeat these lines
                    if (salesOrder.Status != null && salesOrder.Status.Equals("X"))
                    {
                        // Status "X" puts the voided banner at the top of each copy, followed by a
                        // blank row.
                        x = 0;
                        // Text is centred only when shorter than the row. For example, 32 columns
                        // and a 12-character string give x = 10, drawn at offset 50. Longer text
                        // starts at the left edge.
                        if (Resources.voided.Length < printerSetting.NumberCols)
                        {
                            x = (printerSetting.NumberCols - Resources.voided.Length) / 2;
                        }
                        e.Graphics.DrawString(Resources.voided, regularFont, Brushes.Black, x * 5, y);
                        y = AddLine(y, lineHeight);
                        y = AddLine(y, lineHeight);
                    }

                    // A check order shows the not-a-receipt title in place of the reprint mark and
                    // store header. When the store setting ReceiptCheckTitleNormal is on, check
                    // orders get the normal header instead.
                    if (isCheckOrder && !Store.ReceiptCheckTitleNormal)
                    {
                        x = 0;
                        if (Resources.not_receipt.Length < printerSetting.NumberCols)
                        {
                            x = (printerSetting.NumberCols - Resources.not_receipt.Length) / 2;
                        }
                        e.Graphics.DrawString(Resources.not_receipt, regularFontSmall, Brushes.Black, x * 5, y);
                        y = AddLine(y, lineHeight);
                        y = AddLine(y, lineHeight);
                    }
                    else
                    {
                        // The reprint mark is centred with the same arithmetic as the header but
                        // without the length check.
                        if (isReprint)
                        {
                            var reprintTxt = "(REPRINT)";
                            x = (printerSetting.NumberCols - reprintTxt.Length) / 2;
                            e.Graphics.DrawString(reprintTxt, regularFontSmall, Brushes.Black, x * 5, y);
                            y = AddLine(y, lineHeight);
                        }

                        // The store header is split on newline, and each piece is centred on its
                        // own row. A blank row follows the last piece.
                        if (Store.ReceiptHeader != null && Store.ReceiptHeader.Length > 0)
                        {
                            var headers = Store.ReceiptHeader.Split('\n');
                            for (int l = 0; l < headers.Length; l++)
                            {
                                var header = headers[l];
                                x = 0;
                                if (header.Length < printerSetting.NumberCols)
                                {
                                    x = (printerSetting.NumberCols - header.Length) / 2;
                                }
                                e.Graphics.DrawString(header, regularFontSmall, Brushes.Black, x * 5, y);
                                y = AddLine(y, lineHeight);
                            }
                            y = AddLine(y, lineHeight);
                        }
                    }

                    // Check orders show order time with the server's name. Other receipts show
                    // sale time with the cashier's name. Both use OrderTime for the date.
                    if (isCheckOrder)
                    {
                        // The label row and the value row use the same left/right column split, so
                        // labels sit over their values. Left text is padded on the right and right
                        // text on the left.
                        e.Graphics.DrawString(Resources.order_time.PadRight(printerSetting.GetReceiptHeaderLeftCols()) + Resources.served_by.PadLeft(printerSetting.GetReceiptHeaderRightCols()), regularFontSmall, Brushes.Black, 0, y);
                        y = AddLine(y, lineHeight);
                        e.Graphics.DrawString(salesOrder.OrderTime.ToString("MMM dd, yyyy HH:mm").PadRight(printerSetting.GetReceiptHeaderLeftCols()) + salesOrder.ServeByName.PadLeft(printerSetting.GetReceiptHeaderRightCols()), regularFontSmall, Brushes.Black, 0, y);
                        y = AddLine(y, lineHeight);
                    }
                    else
                    {
                        e.Graphics.DrawString(Resources.sale_time.PadRight(printerSetting.GetReceiptHeaderLeftCols()) + Resources.cashier.PadLeft(printerSetting.GetReceiptHeaderRightCols()), regularFontSmall, Brushes.Black, 0, y);
                        y = AddLine(y, lineHeight);
                        e.Graphics.DrawString(salesOrder.OrderTime.ToString("MMM dd, yyyy HH:mm").PadRight(printerSetting.GetReceiptHeaderLeftCols()) + salesOrder.CashierName.PadLeft(printerSetting.GetReceiptHeaderRightCols()), regularFontSmall, Brushes.Black, 0, y);
                        y = AddLine(y, lineHeight);
                    }
                    // A blank row separates the time block from what follows.
                    y = AddLine(y, lineHeight);

                    // The customer row needs both a positive CustomerId and a non-empty name. A
                    // walk-in name with CustomerId 0 is handled further down with the order-type
                    // remark instead.
                    if (salesOrder.CustomerId > 0 && salesOrder.CustomerName != null && salesOrder.CustomerName.Length > 0)
                    {
                        e.Graphics.DrawString(string.Format("{0} : {1}", Resources.customer, salesOrder.CustomerName), regularFontSmall, Brushes.Black, 0, y);
                        y = AddLine(y, lineHeight);
                        y = AddLine(y, lineHeight);
                    }

                    // The order-number row has three forms. In resto mode with guests it shows the
                    // order number with the guest count. Otherwise, a remark that is not one of
                    // the seven order-type words shows the order number with that remark.
                    // Otherwise it shows the order number alone. Store.HideOrderNo and an empty
                    // order number are checked only in the last form.
                    if (Store.RestoMode && salesOrder.TotalGuest > 0)
                    {
                        e.Graphics.DrawString(string.Format("#{0}", salesOrder.OrderNo).PadRight(printerSetting.GetReceiptHeaderLeftCols()) + string.Format("{0} {1}", salesOrder.TotalGuest, Resources.guest).PadLeft(printerSetting.GetReceiptHeaderRightCols()), regularFontSmall, Brushes.Black, 0, y);
                        y = AddLine(y, lineHeight);
                    }
                    else if (salesOrder.Remark != null && salesOrder.Remark.Length > 0 
                        && !salesOrder.Remark.Contains("DINE-IN") 
                        && !salesOrder.Remark.Contains("TAKE-AWAY") 
                        && !salesOrder.Remark.Contains("DELIVERY") 
                        && !salesOrder.Remark.Contains("GOFOOD") 
                        && !salesOrder.Remark.Contains("GRABFOOD")
                        && !salesOrder.Remark.Contains("SHOPEEFOOD") 
                        && !salesOrder.Remark.Contains("TRAVELOKA-EATS")
                        )
                    {
                        // A free-text remark goes right-aligned in the right-hand header columns,
                        // opposite the order number.
                        e.Graphics.DrawString(string.Format("#{0}", salesOrder.OrderNo).PadRight(printerSetting.GetReceiptHeaderLeftCols()) + salesOrder.Remark.PadLeft(printerSetting.GetReceiptHeaderRightCols()), regularFontSmall, Brushes.Black, 0, y);
                        y = AddLine(y, lineHeight);
                    }
                    else
                    {
                        // This branch is also reached when the remark is one of the order-type
                        // words. Those remarks are printed above the item list in resto mode
                        // rather than here.
                        if (salesOrder.OrderNo != null && salesOrder.OrderNo.Length>0 && !Store.HideOrderNo)
                        {
                            e.Graphics.DrawString(string.Format("#{0}", salesOrder.OrderNo).PadRight(printerSetting.GetReceiptHeaderLeftCols()), regularFontSmall, Brushes.Black, 0, y);
                            y = AddLine(y, lineHeight);
                        }
                    }

                    // Separator, column-title row, separator: this frames the item list.
                    e.Graphics.DrawString(lineBuilder.ToString(), regularFontSmall, Brushes.Black, 0, y);
                    y = AddLine(y, lineHeight);

                    e.Graphics.DrawString(Resources.item.PadRight(printerSetting.GetReceiptSummaryLabelCols()) + Resources.amount.PadLeft(printerSetting.GetReceiptSummaryAmountCols()), regularFontSmall, Brushes.Black, 0, y);
                    y = AddLine(y, lineHeight);

                    e.Graphics.DrawString(lineBuilder.ToString(), regularFontSmall, Brushes.Black, 0, y);
                    y = AddLine(y, lineHeight);

                    // With no active items list, the whole item section is skipped and the rule
                    // and totals follow directly.
                    if (salesOrder.ActiveOrderItems != null)
                    {
                        // In resto mode, a remark containing any of the seven order-type words is
                        // printed above the items, followed by a blank row. It is qualified by the
                        // table number if set, else by a walk-in customer name when CustomerId is
                        // 0, else printed bare.
                        if(Store.RestoMode && salesOrder.Remark != null && salesOrder.Remark.Length > 0)
                        {
                            if (salesOrder.Remark.Contains("DINE-IN") 
                                || salesOrder.Remark.Contains("TAKE-AWAY") 
                                || salesOrder.Remark.Contains("DELIVERY") 
                                || salesOrder.Remark.Contains("GOFOOD") 
                                || salesOrder.Remark.Contains("GRABFOOD") 
                                || salesOrder.Remark.Contains("SHOPEEFOOD")
                                || salesOrder.Remark.Contains("TRAVELOKA-EATS")
                                )
                            {
                                // A table number takes precedence over the customer name. For
                                // example, remark DINE-IN with table 5 prints "DINE-IN (5)".
                                if(salesOrder.TableNo != null && salesOrder.TableNo.Length>0)
                                {
                                    if(salesOrder.Remark.Length>0 && (salesOrder.Remark.Contains("DINE-IN")
                                        || salesOrder.Remark.Contains("TAKE-AWAY")
                                        || salesOrder.Remark.Contains("DELIVERY")
                                        || salesOrder.Remark.Contains("GOFOOD")
                                        || salesOrder.Remark.Contains("GRABFOOD")
                                        || salesOrder.Remark.Contains("SHOPEEFOOD")
                                        || salesOrder.Remark.Contains("TRAVELOKA-EATS")
                                        ))
                                    {
                                        e.Graphics.DrawString(string.Format("{0} ({1})", salesOrder.Remark, salesOrder.TableNo), regularFontSmall, Brushes.Black, 0, y);
                                    }
                                    else
                                    {
                                        e.Graphics.DrawString(salesOrder.TableNo, regularFontSmall, Brushes.Black, 0, y);
                                    }
                                }
                                else if (salesOrder.CustomerId == 0 && salesOrder.CustomerName != null && salesOrder.CustomerName.Length>0)
                                {
                                    e.Graphics.DrawString(string.Format("{0} ({1})", salesOrder.Remark, salesOrder.CustomerName), regularFontSmall, Brushes.Black, 0, y);
                                }
                                else
                                {
                                    e.Graphics.DrawString(salesOrder.Remark, regularFontSmall, Brushes.Black, 0, y);
                                }

                                y = AddLine(y, lineHeight);
                                y = AddLine(y, lineHeight);
                            }
                        }

                        // The item rows come from GetReceiptOrderItems, not straight from
                        // ActiveOrderItems. Store.ReceiptMergeQty is passed through so that method
                        // decides whether lines are merged.
                        var salesOrderItems = salesOrder.GetReceiptOrderItems(Store.ReceiptMergeQty);
                        //add sales order item modifieds
                        List<SalesOrderItemModified> printOrderItems = new List<SalesOrderItemModified>();
                        // Each item is wrapped in SalesOrderItemModified, and the wrappers are
                        // what get drawn. The modifier name, formatted price fields and per-item
                        // NoDecimal all come from the wrapper.
                        foreach (var salesOrderItem in salesOrderItems)
                        {
                            printOrderItems.Add(new SalesOrderItemModified(salesOrderItem));
                        }
                        //group by modified
                        bool printPerModifier = printerSetting.Name.Contains("[MOD]") && printOrderItems.Select(x => x.ModifiedBy).Distinct().Count() > 1;
                        string currentModifiedBy = "";
                        foreach (var orderItem in printOrderItems)
                        {
                            orderItem.NoDecimal = printerSetting.Name.Contains("[NOD]");
                            // currentModifiedBy starts empty, so the first item gets a header
                            // unless its modifier name is missing. A null ModifiedBy is treated
                            // as an empty name.
                            if (printPerModifier && currentModifiedBy != (orderItem.ModifiedBy?.ToUpper() ?? ""))
                            {
                                e.Graphics.DrawString(lineBuilder.ToString(), regularFontSmall, Brushes.Black, 0, y);
                                y = AddLine(y, lineHeight);
                                currentModifiedBy = orderItem.ModifiedBy?.ToUpper() ?? "";
                                // The modifier name is left-padded by half the spare columns. The
                                // result is then padded on the left to the compact quantity width.
                                // For example, 32 columns and a 3-letter name give 14 spaces plus
                                // the name.
                                var pad = (printerSetting.NumberCols - currentModifiedBy.Length) / 2;
                                string padStr = "".PadLeft(pad);
                                e.Graphics.DrawString(string.Format("{0}{1}", padStr, currentModifiedBy).PadLeft(printerSetting.GetReceiptCompactQtyCols()), regularFontSmall, Brushes.Black, 0, y);
                                y = AddLine(y, lineHeight);
                                e.Graphics.DrawString(lineBuilder.ToString(), regularFontSmall, Brushes.Black, 0, y);
                                y = AddLine(y, lineHeight);
                            }

                            // An item with a variant takes two wrapped rows: the item name, then
                            // "- variant (unit)". The unit part is dropped when the unit is null
                            // or empty. Without a variant only the item name is printed.
                            var itemName = orderItem.ItemName;
                            if (orderItem.ItemVariantName != null && orderItem.ItemVariantName.Length > 0)
                            {
                                // PrintStringDrawing gets y by reference, so it advances the row
                                // position itself. No AddLine follows it, unlike plain DrawString
                                // rows.
                                PrintStringDrawing(orderItem.ItemName, regularFontSmall, maxItemNameLength + 3, ref y, lineHeight, 0, e);
                                var itemUnit = orderItem.Unit;
                                if (itemUnit != null && itemUnit != "")
                                    itemName = string.Format("- {0} ({1})", orderItem.ItemVariantName, itemUnit);
                                else
                                    itemName = orderItem.ItemVariantName;
                                PrintStringDrawing(itemName, regularFontSmall, maxItemNameLength + 3, ref y, lineHeight, 0, e);
                            }
                            else
                            {
                                PrintStringDrawing(orderItem.ItemName, regularFontSmall, maxItemNameLength + 3, ref y, lineHeight, 0, e);
                            }

                            // The serial number row is drawn only when the item has one.
                            if (orderItem.SerialNo != null && orderItem.SerialNo.Length > 0)
                            {
                                e.Graphics.DrawString(string.Format("{0} : {1}", Resources.serial_no, orderItem.SerialNo), regularFontSmall, Brushes.Black, 0, y);
                                y = AddLine(y, lineHeight);
                            }

                            // Item notes print outside resto mode always, and inside resto mode
                            // only when ReceiptPrintItemNotes is on. Each newline-separated note
                            // piece is drawn with PrintDrawingLine and then moved past with
                            // AddLine.
                            if (!Store.RestoMode || Store.ReceiptPrintItemNotes)
                            {
                                if (orderItem.Note != null && orderItem.Note.Length > 0)
                                {
                                    var notes = orderItem.Note.Split('\n');
                                    for (int l = 0; l < notes.Length; l++)
                                    {
                                        PrintDrawingLine(notes[l], regularFontSmall, ref y, lineHeight, e);
                                        y = AddLine(y, lineHeight);
                                    }
                                }
                            }                       

                            // The figures row follows the name rows. The price and a trailing
                            // space are right-aligned in the price columns. "x" plus the quantity
                            // is left-aligned in the quantity columns. The line amount is
                            // right-aligned in the amount columns.
                            e.Graphics.DrawString(string.Format("{0} ", orderItem.FPrice).PadLeft(printerSetting.GetReceiptItemPriceCols()) + string.Format("x{0}", orderItem.FQty).PadRight(printerSetting.GetReceiptItemQtyCols()) + string.Format("{0}", orderItem.FAmount).PadLeft(printerSetting.GetReceiptItemAmountCols()), regularFontSmall, Brushes.Black, 0, y);
                            y = AddLine(y, lineHeight);

                            //combo items
                            if(!Store.ReceiptHideComboItems && orderItem.OrderItemProducts != null && orderItem.OrderItemProducts.Count > 0)
                            {
                                foreach (var product in orderItem.OrderItemProducts)
                                {
                                    string productLabel = "";
                                    if (product.ItemVariantName != null && product.ItemVariantName.Length > 0)
                                    {
                                        // Label form is "{qty}x {name}(+{extra}) ({variant})". The
                                        // (+extra) part appears only when AdditionalPrice is above
                                        // zero. The variant part appears only when a variant name
                                        // is present.
                                        productLabel = string.Format("{0}x {1}{2} ({3})", NumberFormat.ToString3(product.Qty), product.ItemName, product.AdditionalPrice > 0 ? string.Format("(+{0})", NumberFormat.ToString(product.AdditionalPrice)) : "", product.ItemVariantName);
                                        PrintStringDrawing(productLabel, regularFontSmall, maxItemNameLength+3, ref y, lineHeight, 0, e);
                                    }
                                    else
                                    {
                                        productLabel = string.Format("{0}x {1}{2}", NumberFormat.ToString3(product.Qty), product.ItemName, product.AdditionalPrice > 0 ? string.Format("(+{0})", NumberFormat.ToString(product.AdditionalPrice)) : "");
                                        PrintStringDrawing(productLabel, regularFontSmall, maxItemNameLength+3, ref y, lineHeight, 0, e);
                                    }
                                }
                            }

                            //addons
                            if (orderItem.OrderItemAddons != null && orderItem.OrderItemAddons.Count > 0)
                            {
                                foreach (var addon in orderItem.OrderItemAddons)
                                {
                                    // With AXQ anywhere in the printer name (no brackets), the
                                    // add-on quantity is multiplied by the item quantity truncated
                                    // to int. For example, add-on 1 on an item of 3 prints 3, and
                                    // on an item of 2.5 prints 2. Without AXQ the add-on's own
                                    // quantity is shown.
                                    var qty = NumberFormat.ToString3(printerSetting.Name.Contains("AXQ") ? addon.Qty * (int)orderItem.Qty : addon.Qty);

                                    // Add-on rows put "+price" in the price columns. The quantity
                                    // and name fill the combined quantity-and-amount width, so no
                                    // amount column is drawn.
                                    e.Graphics.DrawString(string.Format("+{0} ", addon.FPrice).PadLeft(printerSetting.GetReceiptItemPriceCols()) + string.Format("x{0} {1}", qty, addon.Name).PadRight(printerSetting.GetReceiptItemQtyAmountCols()), regularFontSmall, Brushes.Black, 0, y);
                                    y = AddLine(y, lineHeight);
                                }
                            }

                            //item discount
                            if (orderItem.DiscountAmount > 0)
                            {
                                if (orderItem.DiscountRate > 0)
                                {
                                    e.Graphics.DrawString(string.Format("    -{0} ({1})%", orderItem.FDiscountAmount, orderItem.FDiscountPercent), regularFontSmall, Brushes.Black, 0, y);
                                }
                                else
                                {
                                    e.Graphics.DrawString(string.Format("    -{0}", orderItem.FDiscountAmount), regularFontSmall, Brushes.Black, 0, y);
                                }
                                y = AddLine(y, lineHeight);
                            }
                        }
                    }

                    // The closing rule is drawn even when the item section was skipped.
                    e.Graphics.DrawString(lineBuilder.ToString(), regularFontSmall, Brushes.Black, 0, y);
                    y = AddLine(y, lineHeight);

                    e.Graphics.DrawString(Resources.subtotal.PadRight(printerSetting.GetReceiptSummaryLabelCols()) + salesOrder.FOrderAmount.PadLeft(printerSetting.GetReceiptSummaryAmountCols()), regularFontSmall, Brushes.Black, 0, y);
                    y = AddLine(y, lineHeight);
                    // The order discount label uses DiscountName if set, else "Disc. n%" when a
                    // rate exists, else plain "Disc.". The amount is always shown with a leading
                    // minus.
                    if (salesOrder.DiscountAmount > 0)
                    {
                        if (salesOrder.DiscountName != null && salesOrder.DiscountName.Length > 0)
                        {
                            e.Graphics.DrawString(salesOrder.DiscountName.PadRight(printerSetting.GetReceiptSummaryLabelCols()) + string.Format("-{0}", salesOrder.FDiscountAmount).PadLeft(printerSetting.GetReceiptSummaryAmountCols()), regularFontSmall, Brushes.Black, 0, y);
                        }
                        else if (salesOrder.DiscountRate > 0)
                        {
                            e.Graphics.DrawString(string.Format("Disc. {0}%", salesOrder.FDiscountPercent).PadRight(printerSetting.GetReceiptSummaryLabelCols()) + string.Format("-{0}", salesOrder.FDiscountAmount).PadLeft(printerSetting.GetReceiptSummaryAmountCols()), regularFontSmall, Brushes.Black, 0, y);
                        }
                        else
                        {
                            e.Graphics.DrawString("Disc. ".PadRight(printerSetting.GetReceiptSummaryLabelCols()) + string.Format("-{0}", salesOrder.FDiscountAmount).PadLeft(printerSetting.GetReceiptSummaryAmountCols()), regularFontSmall, Brushes.Black, 0, y);
                        }
                        y = AddLine(y, lineHeight);
                    }
                    // Each surcharge or deduction row appears only when its amount is positive.
                    // Rounding is the exception: any non-zero value prints, including negative
                    // rounding.
                    if (salesOrder.ServiceChargeAmount > 0)
                    {
                        e.Graphics.DrawString(string.Format("{0} {1}%", Resources.service_charge, salesOrder.FServiceChargePercent).PadRight(printerSetting.GetReceiptSummaryLabelCols()) + string.Format("{0}", salesOrder.FServiceChargeAmount).PadLeft(printerSetting.GetReceiptSummaryAmountCols()), regularFontSmall, Brushes.Black, 0, y);
                        y = AddLine(y, lineHeight);
                    }
                    if (salesOrder.ShippingCost > 0)
                    {
                        e.Graphics.DrawString(Resources.shipping.PadRight(printerSetting.GetReceiptSummaryLabelCols()) + string.Format("{0}", salesOrder.FShippingCost).PadLeft(printerSetting.GetReceiptSummaryAmountCols()), regularFontSmall, Brushes.Black, 0, y);
                        y = AddLine(y, lineHeight);
                    }
                    if (salesOrder.TaxAmount > 0)
                    {
                        e.Graphics.DrawString(string.Format("{0} {1}%", Store.TaxName, salesOrder.FTaxPercent).PadRight(printerSetting.GetReceiptSummaryLabelCols()) + string.Format("{0}", salesOrder.FTaxAmount).PadLeft(printerSetting.GetReceiptSummaryAmountCols()), regularFontSmall, Brushes.Black, 0, y);
                        y = AddLine(y, lineHeight);
                    }
                    if (salesOrder.RedeemedAmount > 0)
                    {
                        e.Graphics.DrawString(string.Format("{0} -{1} pts", Resources.redeemed, salesOrder.FRedeemedPoints).PadRight(printerSetting.GetReceiptSummaryLabelCols()) + string.Format("{0}", salesOrder.FRedeemedAmount).PadLeft(printerSetting.GetReceiptSummaryAmountCols()), regularFontSmall, Brushes.Black, 0, y);
                        y = AddLine(y, lineHeight);
                    }
                    if (salesOrder.RoundedAmount != 0)
                    {
                        e.Graphics.DrawString(Resources.rounding.PadRight(printerSetting.GetReceiptSummaryLabelCols()) + string.Format("{0}", salesOrder.FRoundedAmount).PadLeft(printerSetting.GetReceiptSummaryAmountCols()), regularFontSmall, Brushes.Black, 0, y);
                        y = AddLine(y, lineHeight);
                    }
                    if (salesOrder.PaymentChargeAmount > 0)
                    {
                        // The payment-charge label is looked up from the order's payment mode
                        // through DataAccess. It falls back to the payment_charge resource when
                        // the lookup gives null or an empty string.
                        var paymentChargeName = DataAccess.Instance.GetPaymentModeExtraChargeName(salesOrder.PaymentModeId);
                        if (paymentChargeName == null || paymentChargeName.Length == 0)
                        {
                            paymentChargeName = Resources.payment_charge;
                        }
                        e.Graphics.DrawString(string.Format("{0} {1}%", paymentChargeName, salesOrder.FPaymentChargePercent).PadRight(printerSetting.GetReceiptSummaryLabelCols()) + string.Format("{0}", salesOrder.FPaymentChargeAmount).PadLeft(printerSetting.GetReceiptSummaryAmountCols()), regularFontSmall, Brushes.Black, 0, y);
                        y = AddLine(y, lineHeight);
                    }
                    // A blank row sets the grand total apart from the breakdown above it.
                    y = AddLine(y, lineHeight);
                    e.Graphics.DrawString(Resources.grand_total.PadRight(printerSetting.GetReceiptSummaryLabelCols()) + string.Format("{0} {1}", salesOrder.CurrencySymbol, salesOrder.FTotalAmount).PadLeft(printerSetting.GetReceiptSummaryAmountCols()), regularFontSmall, Brushes.Black, 0, y);
                    y = AddLine(y, lineHeight);
                    // Orders with a payment mode get the payment block, tax inclusion, points,
                    // server and footer. Orders without one fall to the else branch, which prints
                    // only item count, notes and shipping. Unpaid orders therefore show no store
                    // footer.
                    if (salesOrder.PaymentModeId > 0)
                    {
                        decimal tenderedAmount = salesOrder.PaymentAmount;
                        // For payment mode id 1 used alone, the tendered amount is shown instead
                        // of the payment amount. When a second mode exists, PaymentAmount is shown
                        // even for mode 1.
                        if (salesOrder.PaymentModeId == 1 && salesOrder.PaymentModeId2 == 0)
                        {
                            tenderedAmount = salesOrder.TenderedAmount;
                        }
                        e.Graphics.DrawString(salesOrder.PaymentModeName.PadRight(printerSetting.GetReceiptSummaryLabelCols()) + string.Format("{0} {1}", salesOrder.CurrencySymbol, NumberFormat.ToString(tenderedAmount)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()), regularFontSmall, Brushes.Black, 0, y);
                        y = AddLine(y, lineHeight);
                        if (salesOrder.PaymentRef != null && salesOrder.PaymentRef.Length > 0)
                        {
                            e.Graphics.DrawString(string.Format("Ref : {0}", salesOrder.PaymentRef), regularFontSmall, Brushes.Black, 0, y);
                            y = AddLine(y, lineHeight);
                        }
                        // The due date is printed only when it lies after today. A due date of
                        // today or earlier is left off.
                        if (salesOrder.PaymentDueDate != null && salesOrder.PaymentDueDate > DateTime.Today)
                        {
                            e.Graphics.DrawString(string.Format("{0} : {1}", Resources.payment_due_date, salesOrder.PaymentDueDate.ToString("dd MMM yyyy")), regularFontSmall, Brushes.Black, 0, y);
                            y = AddLine(y, lineHeight);
                        }
                        // A second payment mode adds its own amount row and, if present, its own
                        // reference row.
                        if (salesOrder.PaymentModeId2 > 0)
                        {
                            e.Graphics.DrawString(salesOrder.PaymentModeName2.PadRight(printerSetting.GetReceiptSummaryLabelCols()) + string.Format("{0} {1}", salesOrder.CurrencySymbol, NumberFormat.ToString(salesOrder.PaymentAmount2)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()), regularFontSmall, Brushes.Black, 0, y);
                            y = AddLine(y, lineHeight);
                            if (salesOrder.PaymentRef2 != null && salesOrder.PaymentRef2.Length > 0)
                            {
                                e.Graphics.DrawString(string.Format("Ref : {0}", salesOrder.PaymentRef2), regularFontSmall, Brushes.Black, 0, y);
                                y = AddLine(y, lineHeight);
                            }
                        }
                        // Each credit payment gets an amount row and a date row. The date row
                        // shows the order's PaymentDate for every entry.
                        if (salesOrder.CreditPaymentAmount > 0 && salesOrder.CreditPayments != null)
                        {
                            foreach (var payment in salesOrder.CreditPayments)
                            {
                                e.Graphics.DrawString(payment.PaymentModeName.PadRight(printerSetting.GetReceiptSummaryLabelCols()) + string.Format("{0} {1}", salesOrder.CurrencySymbol, NumberFormat.ToString(payment.PaymentAmount)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()), regularFontSmall, Brushes.Black, 0, y);
                                y = AddLine(y, lineHeight);
                                e.Graphics.DrawString(string.Format("{0} : {1}", Resources.payment_date, salesOrder.PaymentDate.ToString("dd MMM yyyy")), regularFontSmall, Brushes.Black, 0, y);
                                y = AddLine(y, lineHeight);
                            }
                            // Outstanding is the order total less the credited sum. For example,
                            // total 100000 with 40000 credited prints 60000.
                            var outstandingAmount = salesOrder.TotalAmount - salesOrder.CreditPaymentAmount;
                            e.Graphics.DrawString(Resources.outstanding_amount.PadRight(printerSetting.GetReceiptSummaryLabelCols()) + string.Format("{0} {1}", salesOrder.CurrencySymbol, NumberFormat.ToString(outstandingAmount)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()), regularFontSmall, Brushes.Black, 0, y);
                            y = AddLine(y, lineHeight);
                        }
                        // Change due is printed only when positive.
                        if (salesOrder.ChangeAmount > 0)
                        {
                            e.Graphics.DrawString(Resources.change_due.PadRight(printerSetting.GetReceiptSummaryLabelCols()) + string.Format("{0} {1}", salesOrder.CurrencySymbol, NumberFormat.ToString(salesOrder.ChangeAmount)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()), regularFontSmall, Brushes.Black, 0, y);
                            y = AddLine(y, lineHeight);
                        }
                        //include DPP/TAX
                        if (!printerSetting.Name.Contains("[HTX]") && !salesOrder.IsDepositTransaction)
                        {
                            // ExtraDeserialize is null-checked, so an order without extra data
                            // falls through to the store-rate branch.
                            var summaryTax = salesOrder.ExtraDeserialize?.SummaryTax;
                            if (summaryTax != null)
                            {
                                y = AddLine(y, lineHeight);
                                // [HTD] hides the DPP row but keeps the inclusive-tax row. GetDPP
                                // receives the [NOD] flag and the summary's IsTax11_12 value.
                                if (!printerSetting.Name.Contains("[HTD]"))
                                {
                                    y = AddLine(y, lineHeight);
                                    var label = "DPP".PadRight(printerSetting.GetReceiptSummaryLabelCols());
                                    var totalAmount = string.Format("{0} {1}", salesOrder.CurrencySymbol, NumberFormat.ToString(salesOrder.GetDPP(Store, printerSetting.Name.Contains("[NOD]"), summaryTax.IsTax11_12))).PadLeft(printerSetting.GetReceiptSummaryAmountCols());
                                    e.Graphics.DrawString(label + totalAmount, regularFontSmall, Brushes.Black, 0, y);
                                    y = AddLine(y, lineHeight);
                                }
                                // The rate is a fraction scaled by 100 for display, so 0.11 prints
                                // as 11. The included amount is truncated to a whole number before
                                // formatting.
                                var taxInclText = $"{Resources.inclusive} {Store.TaxName} {NumberFormat.ToString(summaryTax.TaxRate * 100)}% ({salesOrder.CurrencySymbol} {NumberFormat.ToString((int)summaryTax.TaxIncludedAmount)})";
                                e.Graphics.DrawString(taxInclText, regularFontSmall, Brushes.Black, 0, y);
                                y = AddLine(y, lineHeight);
                            }
                            else if (Store.PriceTaxIncluded && salesOrder.TaxAmount == 0)
                            {
                                y = AddLine(y, lineHeight);
                                e.Graphics.DrawString(string.Format("{0} {1} {2}% ({3} {4})", Resources.inclusive, Store.TaxName, NumberFormat.ToString(Store.TaxRate * 100), salesOrder.CurrencySymbol, NumberFormat.ToString(salesOrder.GetInclusiveTaxAmount(Store, false))), regularFontSmall, Brushes.Black, 0, y);
                                y = AddLine(y, lineHeight);
                            }
                        }
                        // The item count sums Qty over ActiveOrderItems, not over the merged
                        // receipt lines. Fractional quantities add as they are.
                        if (Store.ReceiptPrintNumberItems)
                        {
                            var itemCountText = string.Format("{0}: {1}", Resources.number_of_items, NumberFormat.ToString(salesOrder.ActiveOrderItems.Sum(x => x.Qty)));
                            y = AddLine(y, lineHeight);
                            e.Graphics.DrawString(itemCountText, regularFontSmall, Brushes.Black, 0, y);
                            y = AddLine(y, lineHeight);
                        }
                        // In this branch the order notes go out in one DrawString call with a
                        // single row advance.
                        if (salesOrder.Notes != null && salesOrder.Notes.Length > 0)
                        {
                            y = AddLine(y, lineHeight);
                            e.Graphics.DrawString(salesOrder.Notes, regularFontSmall, Brushes.Black, 0, y);
                            y = AddLine(y, lineHeight);
                        }
                        // The recipient row is added only when ShippingTo is set, with the phone
                        // in brackets if present. The address always follows. Subdistrict, city
                        // and postal code each take a row only when non-empty.
                        if (salesOrder.ShippingAddress != null && salesOrder.ShippingAddress.Length > 0)
                        {
                            y = AddLine(y, lineHeight);
                            e.Graphics.DrawString(string.Format("{0} :", Resources.shipping_to), regularFontSmall, Brushes.Black, 0, y);
                            if (salesOrder.ShippingTo != null && salesOrder.ShippingTo.Length > 0)
                            {
                                y = AddLine(y, lineHeight);
                                if (salesOrder.ShippingPhone != null && salesOrder.ShippingPhone.Length > 0)
                                {
                                    e.Graphics.DrawString(string.Format("{0} ({1})", salesOrder.ShippingTo, salesOrder.ShippingPhone), regularFontSmall, Brushes.Black, 0, y);
                                }
                                else
                                {
                                    e.Graphics.DrawString(string.Format("{0}", salesOrder.ShippingTo), regularFontSmall, Brushes.Black, 0, y);
                                }
                            }
                            y = AddLine(y, lineHeight);
                            e.Graphics.DrawString(salesOrder.ShippingAddress, regularFontSmall, Brushes.Black, 0, y);
                            if (salesOrder.ShippingSubdistrictName != null && salesOrder.ShippingSubdistrictName.Length > 0)
                            {
                                y = AddLine(y, lineHeight);
                                e.Graphics.DrawString(string.Format("{0}", salesOrder.ShippingSubdistrictName), regularFontSmall, Brushes.Black, 0, y);
                            }
                            if (salesOrder.ShippingCityName != null && salesOrder.ShippingCityName.Length > 0)
                            {
                                y = AddLine(y, lineHeight);
                                e.Graphics.DrawString(string.Format("{0}", salesOrder.ShippingCityName), regularFontSmall, Brushes.Black, 0, y);
                            }
                            if (salesOrder.ShippingPostalCode != null && salesOrder.ShippingPostalCode.Length > 0)
                            {
                                y = AddLine(y, lineHeight);
                                e.Graphics.DrawString(string.Format("{0}", salesOrder.ShippingPostalCode), regularFontSmall, Brushes.Black, 0, y);
                            }
                            y = AddLine(y, lineHeight);
                        }
                        // The points block needs the loyalty-point setting, a registered customer,
                        // and a positive beginning or balance. The redeemed row inside it appears
                        // only when points were redeemed.
                        if(Store.WithLpoint && salesOrder.CustomerId > 0 && (salesOrder.BeginningPoints > 0 || salesOrder.BalancePoints > 0))
                        {
                            y = AddLine(y, lineHeight);
                            e.Graphics.DrawString(Resources.beginning_points.PadRight(printerSetting.GetReceiptSummaryLabelCols()) + string.Format("{0}", NumberFormat.ToString(salesOrder.BeginningPoints)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()), regularFontSmall, Brushes.Black, 0, y);
                            y = AddLine(y, lineHeight);
                            e.Graphics.DrawString(Resources.earned_points.PadRight(printerSetting.GetReceiptSummaryLabelCols()) + string.Format("{0}", NumberFormat.ToString(salesOrder.EarnedPoints)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()), regularFontSmall, Brushes.Black, 0, y);
                            y = AddLine(y, lineHeight);
                            if(salesOrder.RedeemedPoints > 0)
                            {
                                e.Graphics.DrawString(Resources.redeemed_points.PadRight(printerSetting.GetReceiptSummaryLabelCols()) + string.Format("{0}", NumberFormat.ToString(salesOrder.RedeemedPoints)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()), regularFontSmall, Brushes.Black, 0, y);
                                y = AddLine(y, lineHeight);
                            }
                            e.Graphics.DrawString(Resources.total_points.PadRight(printerSetting.GetReceiptSummaryLabelCols()) + string.Format("{0}", NumberFormat.ToString(salesOrder.BalancePoints)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()), regularFontSmall, Brushes.Black, 0, y);
                            y = AddLine(y, lineHeight);
                        }
                        // The server's name is printed when the store tracks servers, or whenever
                        // the server differs from the cashier.
                        if (Store.TrackServer || salesOrder.ServeById != salesOrder.CashierId)
                        {
                            y = AddLine(y, lineHeight);
                            e.Graphics.DrawString(string.Format("{0} : {1}", Resources.served_by, salesOrder.ServeByName), regularFontSmall, Brushes.Black, 0, y);
                            y = AddLine(y, lineHeight);
                        }
                        // Footer pieces are centred one per row, the same way as the header
                        // pieces.
                        if (Store.ReceiptFooter != null && Store.ReceiptFooter.Length > 0)
                        {
                            y = AddLine(y, lineHeight);
                            var footers = Store.ReceiptFooter.Split('\n');
                            for (int l = 0; l < footers.Length; l++)
                            {
                                var footer = footers[l];
                                x = 0;
                                if (footer.Length < printerSetting.NumberCols)
                                {
                                    x = (printerSetting.NumberCols - footer.Length) / 2;
                                }
                                e.Graphics.DrawString(footer, regularFontSmall, Brushes.Black, x * 5, y);
                                y = AddLine(y, lineHeight);
                            }
                        }
                    }
                    else
                    {
                        // The unpaid branch repeats the item count, notes and shipping rows. Here
                        // notes go through PrintDrawingLine instead of a single DrawString.
                        if (Store.ReceiptPrintNumberItems)
                        {
                            var itemCountText = string.Format("{0}: {1}", Resources.number_of_items, NumberFormat.ToString(salesOrder.ActiveOrderItems.Sum(x => x.Qty)));
                            y = AddLine(y, lineHeight);
                            e.Graphics.DrawString(itemCountText, regularFontSmall, Brushes.Black, 0, y);
                            y = AddLine(y, lineHeight);
                        }
                        if (salesOrder.Notes != null && salesOrder.Notes.Length > 0)
                        {
                            y = AddLine(y, lineHeight);
                            PrintDrawingLine(salesOrder.Notes, regularFontSmall, ref y, lineHeight, e);
                            y = AddLine(y, lineHeight);
                        }
                        if (salesOrder.ShippingAddress != null && salesOrder.ShippingAddress.Length > 0)
                        {
                            y = AddLine(y, lineHeight);
                            e.Graphics.DrawString(string.Format("{0} :", Resources.shipping_to), regularFontSmall, Brushes.Black, 0, y);
                            if (salesOrder.ShippingTo != null && salesOrder.ShippingTo.Length > 0)
                            {
                                y = AddLine(y, lineHeight);
                                if (salesOrder.ShippingPhone != null && salesOrder.ShippingPhone.Length > 0)
                                {
                                    e.Graphics.DrawString(string.Format("{0} ({1})", salesOrder.ShippingTo, salesOrder.ShippingPhone), regularFontSmall, Brushes.Black, 0, y);
                                }
                                else
                                {
                                    e.Graphics.DrawString(string.Format("{0}", salesOrder.ShippingTo), regularFontSmall, Brushes.Black, 0, y);
                                }
                            }
                            y = AddLine(y, lineHeight);
                            e.Graphics.DrawString(salesOrder.ShippingAddress, regularFontSmall, Brushes.Black, 0, y);
                            if (salesOrder.ShippingSubdistrictName != null && salesOrder.ShippingSubdistrictName.Length > 0)
                            {
                                y = AddLine(y, lineHeight);
                                e.Graphics.DrawString(string.Format("{0}", salesOrder.ShippingSubdistrictName), regularFontSmall, Brushes.Black, 0, y);
                            }
                            if (salesOrder.ShippingCityName != null && salesOrder.ShippingCityName.Length > 0)
                            {
                                y = AddLine(y, lineHeight);
                                e.Graphics.DrawString(string.Format("{0}", salesOrder.ShippingCityName), regularFontSmall, Brushes.Black, 0, y);
                            }
                            if (salesOrder.ShippingPostalCode != null && salesOrder.ShippingPostalCode.Length > 0)
                            {
                                y = AddLine(y, lineHeight);
                                e.Graphics.DrawString(string.Format("{0}", salesOrder.ShippingPostalCode), regularFontSmall, Brushes.Black, 0, y);
                            }
                            y = AddLine(y, lineHeight);
                        }
                    }
                    // Three blank rows end each copy. They also form the gap before the next copy.
                    y = AddLine(y, lineHeight);
                    y = AddLine(y, lineHeight);
                    y = AddLine(y, lineHeight);
                }

                // All copies fit on this one page, so printing stops after it.
                e.HasMorePages = false;
                // The paper is 80 wide, in the hundredths of an inch that PaperSize uses, and
                // exactly as tall as the final y.
                e.PageSettings.PaperSize = new PaperSize("First custom size", 80, y);
                return y;
            }
            catch (Exception ex)
            {
                // Only the exception message reaches showError. The return of 0 tells the caller
                // no height was produced.
                showError(ex.Message);
                return 0;
            }
        }
    }
}
