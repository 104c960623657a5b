/*
 * Builds the complete text of one sales receipt from a sales order, the store settings and a
 * printer setting, and returns it as one string for the caller to send to a printer. The text
 * mixes readable lines with printer control sequences. With isOPOS set, the method writes ESC|
 * sequences, and leaves them out when NoFormat is true; otherwise it always writes raw ESC
 * sequences. Sections are appended to one StringBuilder in a fixed order: title, header, item
 * list, totals, grand total, payment details or the extras for unpaid orders, footer, and paper
 * feed. Bracketed tags in the printer's Name switch single sections or formats on and off. Any
 * exception returns an empty string rather than a partial receipt.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Text;

using MelbeZa.Model;
using MelbeZa.Model.db;
using Newtonsoft.Json;
using MelbeZa.Helper;
using MelbeZa.Data;
using System.Windows;

namespace MelbeZa.ViewModel
{
    public abstract partial class ViewModelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Returns the receipt text for salesOrder laid out to printerSetting's column count.
        /// isCheckOrder swaps the title and header fields for a pre-payment check, isReprint adds a
        /// reprint marker, and isOPOS picks between the two control-sequence styles. The method
        /// also writes NoDecimal onto the passed order and onto each item wrapper, so the order
        /// stays changed after the call. Column widths come from the PrinterSetting Get…Cols
        /// helpers. PadLeft and PadRight never truncate, so a value wider than its column pushes
        /// the rest of that line to the right.
        /// </summary>
        private string PrintReceiptData(PrinterSetting printerSetting, Model.db.SalesOrder salesOrder, bool isCheckOrder, bool isOPOS, bool isReprint)
        {
            try
            {
                // Every section appends to this one builder in order. Nothing reaches a printer
                // here: the finished string is logged and returned, and the caller does the
                // printing.
                StringBuilder sb = new StringBuilder();

                // When the printer name carries "[IDR]", each amount column is written as "IDR "
                // plus the amount, for example "IDR 25000". When withCurrency is empty, wide
                // printers write the order's CurrencySymbol and a space in front of the larger
                // totals instead, and item amounts get no prefix at all.
                string withCurrency = printerSetting.Name.Contains("[IDR]") ? "IDR " : "";

                // A null Extra string is not passed to Newtonsoft and gives a null salesOrderExtra.
                // A JSON "null" gives a null salesOrderExtra, which the later
                // checks allow for.
                SalesOrderExtra salesOrderExtra = salesOrder.Extra != null ? JsonConvert.DeserializeObject<SalesOrderExtra>(salesOrder.Extra) : null;
                // Setting this on the order itself lets the order's formatted F-amounts follow the
                // printer's "[NOD]" tag. Each item wrapper gets the same flag further down.
                salesOrder.NoDecimal = printerSetting.Name.Contains("[NOD]");

                // Opening format state. For OPOS printers nothing is written when NoFormat is set.
                // For other printers the raw sequence is always written and is followed by the
                // same "a1" sequence that the later branches label center, so the title block
                // starts centered.
                if (isOPOS)
                {
                    if (!printerSetting.NoFormat)
                    {
                        sb.Append("\x001B" + "|N");
                        sb.Append("\x001B" + "|cA");
                    }
                }
                else
                {
                    sb.Append("\x1B" + "!" + "\x00" + "\x0D" + "\x1B" + "c6" + "\x01" + "\x1B" + "R3\x0D\x0A");
                    sb.Append("\x1B" + "a1");
                }
                // Status "X" is compared with case-sensitive ordinal Equals, so a lower-case "x"
                // prints no voided banner. The banner is written in the larger font and then the
                // opening format state is rewritten, so the title below goes back to the normal
                // size and centered.
                if (salesOrder.Status != null && salesOrder.Status.Equals("X"))
                {
                    if (isOPOS)
                    {
                        if (!printerSetting.NoFormat)
                        {
                            sb.Append("\x1B" + "|2C"); //font size
                        }
                    }
                    else
                    {
                        sb.Append("\x1B" + "!" + "\x24"); //font size
                    }

                    sb.Append(Properties.Resources.voided);
                    if (isOPOS)
                    {
                        if (!printerSetting.NoFormat)
                        {
                            sb.Append("\x001B" + "|N");
                            sb.Append("\x001B" + "|cA");
                        }
                    }
                    else
                    {
                        sb.Append("\x1B" + "!" + "\x00" + "\x0D" + "\x1B" + "c6" + "\x01" + "\x1B" + "R3\x0D\x0A");
                        sb.Append("\x1B" + "a1");
                    }
                    sb.Append("\n");
                }

                // Title selection. A check order gets the not_receipt text unless the store wants
                // normal check titles or the printer name has "[HRP]". In every other case the
                // store header prints, and a reprint first gets "(REPRINT)" unless "[HRP]" is
                // present. So "[HRP]" both hides the reprint marker and gives check orders the
                // normal header.
                if (isCheckOrder
                    && !Store.ReceiptCheckTitleNormal
                    && !printerSetting.Name.Contains("[HRP]"))
                {
                    sb.Append(Properties.Resources.not_receipt);
                } else
                {
                    if (isReprint
                        && !printerSetting.Name.Contains("[HRP]"))
                    {
                        sb.Append("(REPRINT)");
                        sb.Append("\n");
                    }

                    if (Store.ReceiptHeader != null
                        && Store.ReceiptHeader.Length > 0)
                    {
                        sb.Append(Store.ReceiptHeader);
                    }
                }
                

                // Ends the title block. Non-OPOS printers are switched back to left alignment. The
                // OPOS branch only writes the normal reset, with no separate alignment command.
                sb.Append("\n\n");

                if (isOPOS)
                {
                    if (!printerSetting.NoFormat)
                    {
                        sb.Append("\x001B" + "|N");
                    }
                }
                else
                {
                    sb.Append("\x1B" + "a0");
                }

                // set header order time / served by

                if (isCheckOrder)
                {
                    // Check orders show order time and served-by; paid receipts show sale time and
                    // cashier. With fewer than 32 columns, the date and the upper-cased name each
                    // go on their own line with no labels. At 32 or more columns, a label row and
                    // a value row are written, each split into a left part and a right part using
                    // the header column widths.
                    if (printerSetting.NumberCols < 32)
                    {
                        sb.Append(salesOrder.OrderTime.ToString("MMM dd, yyyy HH:mm"));
                        sb.Append("\n");
                        // ToUpper on a null ServeByName or CashierName throws. The catch blocks at
                        // the end then turn the whole receipt into an empty string.
                        sb.Append(salesOrder.ServeByName.ToUpper());
                    }
                    else
                    {
                        sb.Append(Properties.Resources.order_time.PadRight(printerSetting.GetReceiptHeaderLeftCols()));
                        sb.Append(Properties.Resources.served_by.PadLeft(printerSetting.GetReceiptHeaderRightCols()));
                        sb.Append("\n");
                        sb.Append(salesOrder.OrderTime.ToString("MMM dd, yyyy HH:mm").PadRight(printerSetting.GetReceiptHeaderLeftCols()));
                        sb.Append(salesOrder.ServeByName.ToUpper().PadLeft(printerSetting.GetReceiptHeaderRightCols()));
                    }
                }
                else
                {
                    if (printerSetting.NumberCols < 32)
                    {
                        sb.Append(salesOrder.OrderTime.ToString("MMM dd, yyyy HH:mm"));
                        sb.Append("\n");
                        sb.Append(salesOrder.CashierName.ToUpper());
                    }
                    else
                    {
                        sb.Append(Properties.Resources.sale_time.PadRight(printerSetting.GetReceiptHeaderLeftCols()));
                        sb.Append(Properties.Resources.cashier.PadLeft(printerSetting.GetReceiptHeaderRightCols()));
                        sb.Append("\n");
                        sb.Append(salesOrder.OrderTime.ToString("MMM dd, yyyy HH:mm").PadRight(printerSetting.GetReceiptHeaderLeftCols()));
                        sb.Append(salesOrder.CashierName.ToUpper().PadLeft(printerSetting.GetReceiptHeaderRightCols()));
                    }
                       
                }

             
                sb.Append("\n\n");


                // A customer line prints when CustomerName is set. Without a name, Remark is used
                // as the customer, but only when it contains none of the order-type keywords.
                // Remarks that do contain a keyword go to the bold order-type block below instead.
                if (salesOrder.CustomerName != null
                    && salesOrder.CustomerName.Length > 0)
                {

                    sb.Append(string.Format("{0} : {1}", Properties.Resources.customer, salesOrder.CustomerName));
                    sb.Append("\n");
                    sb.Append("\n");
                }
                else if (salesOrder.Remark != null
                       && salesOrder.Remark.Length > 0
                       && !salesOrder.Remark.Contains("DINE-IN")
                       && !salesOrder.Remark.Contains("TAKE-AWAY")
                       && !salesOrder.Remark.Contains("DELIVERY")
                       && !salesOrder.Remark.Contains("GOFOOD")
                       && !salesOrder.Remark.Contains("GRABFOOD")
                       && !salesOrder.Remark.Contains("SHOPEEFOOD")
                       && !salesOrder.Remark.Contains("TRAVELOKA-EATS"))
                {

                    sb.Append(string.Format("{0} : {1}", Properties.Resources.customer, salesOrder.Remark));
                    sb.Append("\n");
                    sb.Append("\n");
                }


                // On narrow printers the order number gets its own line. On wide printers it fills
                // the left header column, so the queue number or guest count can share the line on
                // the right.
                if (salesOrder.OrderNo != null
                    && salesOrder.OrderNo.Length > 0
                    && !Store.HideOrderNo)
                {
                    if (printerSetting.NumberCols < 32)
                    {
                        sb.Append(string.Format("#{0}", salesOrder.OrderNo));
                        sb.Append("\n");
                    }
                    else
                    {
                        sb.Append(string.Format("#{0}", salesOrder.OrderNo).PadRight(printerSetting.GetReceiptHeaderLeftCols()));
                    }    
                }
                else
                {
                    // When there is no order number, or Store.HideOrderNo is set, blank padding of
                    // the left width keeps the right-hand value in its column.
                    sb.Append("".PadRight(printerSetting.GetReceiptHeaderLeftCols()));
                }

                // A queue sequence takes priority over the guest count. The guest count shows only
                // in RestoMode and only when it is positive. For example, with QueueSeq 0,
                // RestoMode on and TotalGuest 4, "4" and the guest label are right-aligned. If
                // neither applies, the line ends empty.
                if (salesOrder.QueueSeq > 0)
                {
                    sb.Append(string.Format("{0}", salesOrder.QueueSeq).PadLeft(printerSetting.GetReceiptHeaderRightCols()));
                }
                else if (Store.RestoMode
                        && salesOrder.TotalGuest > 0)
                {
                    sb.Append(string.Format("{0} {1}", salesOrder.TotalGuest, Properties.Resources.guest).PadLeft(printerSetting.GetReceiptHeaderRightCols()));
                }

                sb.Append("\n");

                
                // PrintLine is called both before and after the Item/Amount heading, and it
                // receives the builder by ref.
                PrintLine(ref sb, printerSetting);

                // The heading uses the summary label and amount widths, the same widths as the
                // totals rows further down, so "Amount" lines up over those totals.
                sb.Append(Properties.Resources.item.PadRight(printerSetting.GetReceiptSummaryLabelCols()));
                sb.Append(Properties.Resources.amount.PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                sb.Append("\n");

                PrintLine(ref sb, printerSetting);

                // Stays 0 when ActiveOrderItems is null. It is printed only when the store turns
                // on ReceiptPrintNumberItems.
                decimal totalItemQty = 0;

                if (salesOrder.ActiveOrderItems != null)
                {
                    // The count is summed from the raw active items before any receipt merging,
                    // and it can be fractional. For example, quantities 2, 1.5 and 1 give 4.5.
                    totalItemQty = salesOrder.ActiveOrderItems.Sum(x => x.Qty);

                    // Because && binds tighter than ||, the bold order-type block prints in
                    // RestoMode when either the remark is non-empty and contains an order-type
                    // keyword, or the order has a table number, or the store uses queues.
                    if (Store.RestoMode
                        && (salesOrder.Remark != null
                            && salesOrder.Remark.Length > 0
                            && (salesOrder.Remark.Contains("DINE-IN")
                            || salesOrder.Remark.Contains("TAKE-AWAY")
                            || salesOrder.Remark.Contains("DELIVERY")
                            || salesOrder.Remark.Contains("GOFOOD")
                            || salesOrder.Remark.Contains("GRABFOOD")
                            || salesOrder.Remark.Contains("SHOPEEFOOD")
                            || salesOrder.Remark.Contains("TRAVELOKA-EATS"))
                            || ((salesOrder.TableNo != null && salesOrder.TableNo.Length > 0) || Store.WithQueue)))
                    {
                        // The block is centered and bold. It is reset to normal, and for non-OPOS
                        // printers to left alignment, once the block ends.
                        if (isOPOS)
                        {
                            if (!printerSetting.NoFormat)
                            {
                                sb.Append("\x001B" + "|cA"); //center
                                sb.Append("\x001B" + "|bC"); //bold
                            }
                        }
                        else
                        {
                            sb.Append("\x1B" + "a1"); //center
                            sb.Append("\x1B" + "E" + "G"); //bold
                        }
                            

                        // Priority inside the block: table number first. A keyword remark gives
                        // "REMARK (TABLE)". Otherwise the queue number is shown with the table in
                        // parentheses, if one applies. If neither, the table number prints alone.
                        if (salesOrder.TableNo != null && salesOrder.TableNo. Length > 0)
                        {
                            if (salesOrder.Remark != null
                                && salesOrder.Remark.Length > 0
                                && (salesOrder.Remark.Contains("DINE-IN")
                                || salesOrder.Remark.Contains("TAKE-AWAY")
                                || salesOrder.Remark.Contains("DELIVERY")
                                || salesOrder.Remark.Contains("GOFOOD")
                                || salesOrder.Remark.Contains("GRABFOOD")
                                || salesOrder.Remark.Contains("SHOPEEFOOD")
                                || salesOrder.Remark.Contains("TRAVELOKA-EATS")))
                            {
                                sb.Append(string.Format("{0} ({1})", salesOrder.Remark, salesOrder.TableNo));
                            }
                            else
                            {
                                // The queue number is shown here only when the store uses queues,
                                // Utility returns a non-empty queue number and the printer lacks
                                // "[QB]". With "[QB]", the queue number moves to the bottom of the
                                // receipt.
                                if (Store.WithQueue
                                     && Utility.GetQueueNo(Store, salesOrder).Length > 0
                                     && !printerSetting.Name.Contains("[QB]"))
                                {
                                    // "[Q*]" swaps GetQueueNo for GetQueueNoMasking. The same swap
                                    // is made at every queue line in this method.
                                    if (printerSetting.Name.Contains("[Q*]"))
                                    {
                                        sb.Append(string.Format("Q No. {0} ({1})", Utility.GetQueueNoMasking(Store, salesOrder), salesOrder.TableNo));
                                    } else
                                    {
                                        sb.Append(string.Format("Q No. {0} ({1})", Utility.GetQueueNo(Store, salesOrder), salesOrder.TableNo));
                                    }
                                    
                                } else
                                {
                                    sb.Append(salesOrder.TableNo);
                                }
                                    
                            }

                            sb.Append("\n");
                        }
                        else if (Store.WithQueue
                                 && Utility.GetQueueNo(Store, salesOrder).Length > 0
                                 && !printerSetting.Name.Contains("[QB]"))
                        {
                            if (salesOrder.Remark != null
                                && salesOrder.Remark.Length > 0
                                && (salesOrder.Remark.Contains("DINE-IN")
                                || salesOrder.Remark.Contains("TAKE-AWAY")
                                || salesOrder.Remark.Contains("DELIVERY")
                                || salesOrder.Remark.Contains("GOFOOD")
                                || salesOrder.Remark.Contains("GRABFOOD")
                                || salesOrder.Remark.Contains("SHOPEEFOOD")
                                || salesOrder.Remark.Contains("TRAVELOKA-EATS")))
                            {
                                if (printerSetting.Name.Contains("[Q*]"))
                                {
                                    sb.Append(string.Format("Q No. {0} ({1})", Utility.GetQueueNoMasking(Store, salesOrder), salesOrder.Remark));
                                } else
                                {
                                    sb.Append(string.Format("Q No. {0} ({1})", Utility.GetQueueNo(Store, salesOrder), salesOrder.Remark));
                                }
                                
                            }
                            else
                            {
                                if (printerSetting.Name.Contains("[Q*]"))
                                {
                                    sb.Append(string.Format("Q No. {0}", Utility.GetQueueNoMasking(Store, salesOrder)));
                                } else
                                {
                                    sb.Append(string.Format("Q No. {0}", Utility.GetQueueNo(Store, salesOrder)));
                                }
                                    
                            }
                            sb.Append("\n");

                        }
                        else if (salesOrder.Remark != null && salesOrder.Remark.Length > 0)
                        {
                            sb.Append(salesOrder.Remark);
                            sb.Append("\n");
                        }


                        // Restores the normal font so the item lines below are not bold. The
                        // non-OPOS branch also switches back to left alignment.
                        if (isOPOS)
                        {
                            if (!printerSetting.NoFormat)
                            {
                                sb.Append("\x001B" + "|N"); //normal
                            }
                        }
                        else
                        {
                            sb.Append("\x1B" + "!" + "\x00"); //normal
                            sb.Append("\x1B" + "a0"); //left
                        }

                    }
                   

                    // Each receipt item is wrapped in a SalesOrderItemModified, and the loop works
                    // only on these wrappers. Store.ReceiptMergeQty is passed through to
                    // GetReceiptOrderItems, which chooses the item list.
                    List<SalesOrderItemModified> salesOrderItemModifieds = new List<SalesOrderItemModified>();
                    foreach (SalesOrderItem so in salesOrder.GetReceiptOrderItems(Store.ReceiptMergeQty))
                    {
                        salesOrderItemModifieds.Add(new SalesOrderItemModified(so));
                    }

                    // Grouping by ModifiedBy needs the "[MOD]" tag and more than one distinct raw
                    // value. Distinct is case-sensitive and counts null as a value, while the
                    // headers compare upper-cased text. So the values "x" and "X" turn grouping on
                    // but produce only one header.
                    bool isGroupByModifier = printerSetting.Name.Contains("[MOD]") && salesOrderItemModifieds.Select(x => x.ModifiedBy).Distinct().Count() > 1;

                    string currModifier = "";
                    // When grouping, the items are sorted by ModifiedBy so each group is
                    // contiguous. OrderBy is stable, so the original order is kept within a group,
                    // and null values sort before every other value.
                    foreach (SalesOrderItemModified orderItem in isGroupByModifier ? salesOrderItemModifieds.OrderBy(x => x.ModifiedBy).ToList() : salesOrderItemModifieds)
                    {
                        orderItem.NoDecimal = printerSetting.Name.Contains("[NOD]");

                        // A header is written each time the upper-cased modifier changes. A null
                        // modifier maps to "", which equals the starting currModifier, so
                        // null-modifier items, sorted first, print without any header.
                        if (isGroupByModifier && currModifier != (orderItem.ModifiedBy?.ToUpper() ?? ""))
                        {
                            PrintLine(ref sb, printerSetting);
                            currModifier = orderItem.ModifiedBy?.ToUpper() ?? "";

                            // Centering offset uses integer division. For example, 32 columns and
                            // a 6-character modifier give (32 - 6) / 2 = 13 spaces. A modifier
                            // longer than NumberCols makes the offset negative, PadLeft then
                            // throws, and the catch returns an empty receipt.
                            int space = (printerSetting.NumberCols - currModifier.Length) / 2;
                            string spaceStr = "".PadLeft(space);
                            sb.Append(string.Format("{0}{1}", spaceStr, currModifier).PadLeft(printerSetting.GetReceiptCompactQtyCols()));
                            sb.Append("\n");
                            PrintLine(ref sb, printerSetting);
                        }

                        // Compact mode puts each item on one line: quantity, name, and amount,
                        // each padded to the compact column widths. It skips the SKU, serial
                        // number, note and unit-price lines of the full layout.
                        if (Store.ReceiptCompact)
                        {
                            string itemName = orderItem.ItemName;
                            if (orderItem.ItemVariantName != null && orderItem.ItemVariantName.Length > 0)
                            {
                                itemName = string.Format("{0} - {1}", orderItem.ItemName, orderItem.ItemVariantName);
                            }

                            // An over-long name is cut to one less than the item width, so padding
                            // to the full width always leaves at least one space before the
                            // amount. For example, a width of 18 and a 25-character name keep 17
                            // characters.
                            if (itemName.Length > printerSetting.GetReceiptCompactItemCols())
                            {
                                itemName = itemName.Substring(0, printerSetting.GetReceiptCompactItemCols()-1);
                            }

                            // The quantity text gets a trailing space and is right-aligned in the
                            // quantity column, so it sits just before the name.
                            sb.Append(string.Format("{0} ", orderItem.FQty).PadLeft(printerSetting.GetReceiptCompactQtyCols()));
                            sb.Append(string.Format("{0}", itemName).PadRight(printerSetting.GetReceiptCompactItemCols()));
                            sb.Append(string.Format("{0}{1}", withCurrency, orderItem.FAmount).PadLeft(printerSetting.GetReceiptCompactAmountCols()));
                            sb.Append("\n");
                        }
                        else
                        {
                            // The full layout chooses the item title in order: a non-empty
                            // FItemName; otherwise the name and the variant on two separate lines;
                            // otherwise the name plus the unit in parentheses. The unit suffix is
                            // used only in that last case.
                            string fItemName = orderItem.FItemName;
                            string extraUnit = orderItem.ExtraDeserialize != null && orderItem.ExtraDeserialize.ProductUomName != null ? string.Format(" ({0})", orderItem.ExtraDeserialize.ProductUomName) : "";
                            if (fItemName != "")
                            {
                                sb.Append(fItemName);
                            }
                            else if (orderItem.ItemVariantName != null && orderItem.ItemVariantName.Length > 0)
                            {
                                sb.Append(string.Format("{0}\n{1}", orderItem.ItemName, orderItem.ItemVariantName));
                            }
                            else
                            {
                                sb.Append(orderItem.ItemName + extraUnit);
                            }
                            sb.Append("\n");

                            // With "[SKU]", every item triggers database lookups through
                            // DataAccess. The SKU line prints only when the lookup yields a
                            // non-empty SKU.
                            if (printerSetting.Name.Contains("[SKU]"))
                            {
                                Product product = null;
                                string sku = "";
                                if (orderItem.ProductId > 1)
                                {
                                    product = DataAccess.Instance.GetProductById(orderItem.ProductId);
                                    // When the item has a variant id above 1, only the variant's
                                    // SKU is used. A variant without a SKU does not fall back to
                                    // the product's SKU.
                                    if (orderItem.ProductVariantId > 1)
                                    {
                                        ProductVariant prodVariant = DataAccess.Instance.GetProductVariantById(orderItem.ProductVariantId);
                                        if (prodVariant != null && prodVariant.SKU != null)
                                        {
                                            sku = prodVariant.SKU;
                                        }
                                    }
                                    else
                                    {
                                        if (product != null && product.SKU != null)
                                        {
                                            sku = product.SKU;
                                        }
                                    }
                                    if (sku != null && sku.Length > 0)
                                    {
                                        sb.Append(string.Format("SKU : {0}", sku));
                                        sb.Append("\n");
                                    }
                                }
                            }

                            // The serial number line is labeled from the resources and appears
                            // only when SerialNo is non-empty.
                            if (orderItem.SerialNo != null && orderItem.SerialNo.Length > 0)
                            {
                                sb.Append(string.Format("{0} : {1}", Properties.Resources.serial_no, orderItem.SerialNo));
                                sb.Append("\n");
                            }

                            // Item notes print for non-restaurant stores. In RestoMode they print
                            // only when ReceiptPrintItemNotes is on.
                            if (!Store.RestoMode || Store.ReceiptPrintItemNotes)
                            {
                                if (orderItem.Note != null && orderItem.Note.Length > 0)
                                {
                                    // When the item's extra data holds the discount voucher code
                                    // "BX", the voucher name prints in place of the note. This
                                    // happens only for items that have a non-empty note.
                                    if (orderItem.ExtraDeserialize != null
                                        && !String.IsNullOrEmpty(orderItem.ExtraDeserialize.DiscountVoucherCode)
                                        && orderItem.ExtraDeserialize.DiscountVoucherCode == "BX")
                                    {
                                        sb.Append(orderItem.ExtraDeserialize.DiscountVoucherName);
                                    } else
                                    {
                                        sb.Append(orderItem.Note);
                                    }
                                    
                                    sb.Append("\n");
                                }
                            }

                            // Price line: the unit price right-aligned with a trailing space, then
                            // "x" and the quantity, then the amount. With "[HA]", the unit price
                            // shown includes the add-ons, and the separate add-on lines below are
                            // left out so add-ons are not listed twice.
                            if (!(printerSetting.Name.Contains("[HA]")))
                            {
                                sb.Append(string.Format("{0}{1} ", withCurrency, orderItem.FPrice).PadLeft(printerSetting.GetReceiptItemPriceCols()));
                            } else
                            {
                                sb.Append(string.Format("{0}{1} ", withCurrency, orderItem.FPriceAndAddOn).PadLeft(printerSetting.GetReceiptItemPriceCols()));
                            }
                                
                            // For example, a price of 10000 and a quantity of 2 give "10000 ",
                            // then "x2", then the amount "20000", each padded to its item column.
                            sb.Append(string.Format("x{0}", orderItem.FQty).PadRight(printerSetting.GetReceiptItemQtyCols()));
                            sb.Append(string.Format("{0}{1}", withCurrency, orderItem.FAmount).PadLeft(printerSetting.GetReceiptItemAmountCols()));
                            sb.Append("\n");
                        }
                        

                        // Combo sub-products print unless the store hides them. Each one gets its
                        // own unpadded line with no amount column.
                        if (!Store.ReceiptHideComboItems
                            && orderItem.OrderItemProducts != null
                            && orderItem.OrderItemProducts.Count > 0)
                        {
                            foreach (SalesOrderItemProduct orderItemProduct in orderItem.OrderItemProducts)
                            {
                                // Quantities use whole numbers under NoDecimal and three-decimal
                                // formatting otherwise. Prices use whole numbers or the default
                                // NumberFormat.
                                string qty = orderItem.NoDecimal ? NumberFormat.ToStringInt(orderItemProduct.Qty) : NumberFormat.ToString3(orderItemProduct.Qty);
                                string price = orderItem.NoDecimal ? NumberFormat.ToStringInt(orderItemProduct.AdditionalPrice) : NumberFormat.ToString(orderItemProduct.AdditionalPrice);
                                if (orderItemProduct.ItemVariantName != null
                                    && orderItemProduct.ItemVariantName.Length > 0)
                                {
                                    // Line pattern: "<qty>x <name>(+<price>) (<variant>)<unit>".
                                    // The "(+price)" part appears only when AdditionalPrice is
                                    // above 0. Unit is appended directly, with no separator.
                                    sb.Append(string.Format("{0}x {1}{2} ({3}){4}", qty, orderItemProduct.ItemName, orderItemProduct.AdditionalPrice > 0 ? string.Format("(+{0})", price) : "", orderItemProduct.ItemVariantName, orderItemProduct.Unit));
                                }
                                else
                                {
                                    sb.Append(string.Format("{0}x {1}{2}{3}", qty, orderItemProduct.ItemName, orderItemProduct.AdditionalPrice > 0 ? string.Format("(+{0})", price) : "", orderItemProduct.Unit));
                                }

                                sb.Append("\n");
                            }
                        }

                        // Add-on lines print only when the printer lacks "[HA]", because "[HA]"
                        // already folded add-ons into the unit price.
                        if(!(printerSetting.Name.Contains("[HA]")))
                        {
                            if (orderItem.OrderItemAddons != null
                                && orderItem.OrderItemAddons.Count > 0)
                            {
                                foreach (SalesOrderItemAddOn orderItemAddon in orderItem.OrderItemAddons)
                                {
                                    // An add-on's quantity is per parent item, so it is multiplied
                                    // by the item quantity. For example, 2 of an add-on on an item
                                    // with quantity 3 print as x6.
                                    string qty = orderItem.NoDecimal ? NumberFormat.ToStringInt(orderItemAddon.Qty * orderItem.Qty) : NumberFormat.ToString3(orderItemAddon.Qty * orderItem.Qty);
                                    // The add-on price, with a leading "+", is right-aligned in
                                    // the price column. The quantity and name then fill the
                                    // combined quantity-and-amount width, so no amount prints on
                                    // add-on lines.
                                    sb.Append(string.Format("+{0}{1} ", withCurrency, orderItemAddon.FPrice).PadLeft(printerSetting.GetReceiptItemPriceCols()));
                                    sb.Append(string.Format("x{0} {1}", qty, orderItemAddon.Name).PadRight(printerSetting.GetReceiptItemQtyAmountCols()));
                                    sb.Append("\n");
                                }
                            }
                        }
  
                        // An item discount line prints only when DiscountAmount is positive. Its
                        // label defaults to "Disc.".
                        if (orderItem.DiscountAmount > 0)
                        {
                            string discountName = "Disc.";
                            // The voucher name is read from a fresh deserialization of the item's
                            // Extra JSON. An empty voucher name keeps the default label.
                            if (orderItem.Extra != null && orderItem.Extra.Length > 0)
                            {
                                SalesOrderItemExtra extraItem = JsonConvert.DeserializeObject<SalesOrderItemExtra>(orderItem.Extra);
                                if (extraItem.DiscountVoucherName != null && extraItem.DiscountVoucherName.Length > 0)
                                {
                                    discountName = extraItem.DiscountVoucherName;
                                }
                                
                            }
                            // With a rate, the line reads "<name> -<amount> (<percent>)%". Without
                            // one, only the negative amount follows the name.
                            if (orderItem.DiscountRate > 0)
                            {
                                sb.Append(string.Format("{0} -{1} ({2})%", discountName, orderItem.FDiscountAmount, orderItem.FDiscountPercent));
                            } else
                            {
                                sb.Append(string.Format("{0} -{1}", discountName, orderItem.FDiscountAmount));
                            }
                            
                            sb.Append("\n");
                        }
                    }

                }

                // The separator has exactly NumberCols dashes, so it fills one full printer line.
                for (int i = 0; i < printerSetting.NumberCols; i++)
                {
                    sb.Append("-");
                }

                sb.Append("\n");

                // The subtotal shows the order amount, before the order-level discount and the
                // charges below.
                sb.Append(Properties.Resources.subtotal.PadRight(printerSetting.GetReceiptSummaryLabelCols()));
                sb.Append(string.Format("{0}{1}", withCurrency, salesOrder.FOrderAmount).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                sb.Append("\n");

                // Discount label priority: the order's DiscountName, then "Disc. N%" when a rate
                // is set, then a bare "Disc. ". The row prints only when DiscountAmount is
                // positive.
                if (salesOrder.DiscountAmount > 0)
                {
                    if (salesOrder.DiscountName != null && salesOrder.DiscountName.Length > 0)
                    {
                        sb.Append(salesOrder.DiscountName.PadRight(printerSetting.GetReceiptSummaryLabelCols()));
                    } else if (salesOrder.DiscountRate > 0)
                    {
                        sb.Append(string.Format("Disc. {0}%", salesOrder.FDiscountPercent).PadRight(printerSetting.GetReceiptSummaryLabelCols()));
                    } else
                    {
                        sb.Append(string.Format("Disc. ").PadRight(printerSetting.GetReceiptSummaryLabelCols()));
                    }


                    // The minus sign comes before the currency prefix, as in "-IDR 5000".
                    sb.Append(string.Format("-{0}{1}", withCurrency, salesOrder.FDiscountAmount).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                    sb.Append("\n");
                }

                // The store's own service charge name is used when one is set, otherwise the
                // resource text. "[HTS%]" drops the percent suffix, so the label reads "Service"
                // rather than "Service 5%".
                if (salesOrder.ServiceChargeAmount > 0)
                {

                    if (Store.ServiceChargeName != null && Store.ServiceChargeName.Length > 0)
                    {
                        sb.Append(string.Format("{0}{1}", Store.ServiceChargeName, printerSetting.Name.Contains("[HTS%]") ? "" : string.Format(" {0}%", salesOrder.FServiceChargePercent)).PadRight(printerSetting.GetReceiptSummaryLabelCols()));
                    } else
                    {
                        sb.Append(string.Format("{0}{1}", Properties.Resources.service_charge, printerSetting.Name.Contains("[HTS%]") ? "" : string.Format(" {0}%", salesOrder.FServiceChargePercent)).PadRight(printerSetting.GetReceiptSummaryLabelCols()));
                    }
                    

                    sb.Append(string.Format("{0}{1}", withCurrency, salesOrder.FServiceChargeAmount).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                    sb.Append("\n");
                }

                // The shipping row appears only for a positive shipping cost.
                if (salesOrder.ShippingCost > 0)
                {
                    sb.Append(Properties.Resources.shipping.PadRight(printerSetting.GetReceiptSummaryLabelCols()));
                    sb.Append(string.Format("{0}{1}", withCurrency, salesOrder.FShippingCost).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                    sb.Append("\n");
                }

                // Tax prints when positive and the printer lacks "[HT]". It is skipped only for a
                // deposit order, according to the deserialized Extra, that has a customer id above
                // 0. The inclusive-tax section further down uses the same rule.
                if (salesOrder.TaxAmount > 0 && !printerSetting.Name.Contains("[HT]"))
                {
                    if (salesOrderExtra == null
                        || !salesOrderExtra.IsDeposit 
                        || salesOrder.CustomerId <= 0)
                    {
                        sb.Append(string.Format("{0}{1}", Store.TaxName, printerSetting.Name.Contains("[HTS%]") ? "" : string.Format(" {0}%", salesOrder.FTaxPercent)).PadRight(printerSetting.GetReceiptSummaryLabelCols()));
                        sb.Append(string.Format("{0}{1}", withCurrency, salesOrder.FTaxAmount).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                        sb.Append("\n");
                    }
                }

                // "[HLP]" hides both this redeemed-points row and the loyalty-points summary
                // further down.
                if (salesOrder.RedeemedAmount > 0 && !printerSetting.Name.Contains("[HLP]"))
                {
                    sb.Append(string.Format("{0} -{1} pts", Properties.Resources.redeemed, salesOrder.FRedeemedPoints).PadRight(printerSetting.GetReceiptSummaryLabelCols()));
                    sb.Append(string.Format("{0}{1}", withCurrency, salesOrder.FRedeemedAmount).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                    sb.Append("\n");
                }


                // Of these three payment-charge rows, at most one prints. A flat charge (rate 0,
                // amount above 0) prints here, before rounding. When no charge amount exists, the
                // online transaction fee is shown under the same label. A rate-based charge prints
                // after rounding.
                if (salesOrder.PaymentChargeRate == 0 && salesOrder.PaymentChargeAmount > 0)
                {
                    sb.Append(string.Format("{0}", Properties.Resources.payment_charge).PadRight(printerSetting.GetReceiptSummaryLabelCols()));
                    sb.Append(string.Format("{0}{1}", withCurrency, salesOrder.FPaymentChargeAmount).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                    sb.Append("\n");
                }

                // The online fee is formatted with NumberFormat.ToString directly, so unlike the
                // F-amounts it does not pass through the order's formatted properties.
                if (salesOrder.PaymentChargeAmount == 0)
                {
                    decimal onlineTransCharge = salesOrder.OnlineTransFeeAmount;
                    if (onlineTransCharge > 0)
                    {
                        sb.Append(string.Format("{0}", Properties.Resources.payment_charge).PadRight(printerSetting.GetReceiptSummaryLabelCols()));
                        sb.Append(string.Format("{0}{1}", withCurrency, NumberFormat.ToString(onlineTransCharge)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                        sb.Append("\n");
                    }
                }

                // Rounding prints whenever it is non-zero, so negative rounding amounts show as
                // well.
                if (salesOrder.RoundedAmount != 0)
                {
                    sb.Append(Properties.Resources.rounding.PadRight(printerSetting.GetReceiptSummaryLabelCols()));
                    sb.Append(string.Format("{0}{1}", withCurrency, salesOrder.FRoundedAmount).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                    sb.Append("\n");
                }

                // A rate-based charge takes its label from the payment mode's extra-charge name
                // and falls back to the resource text when the lookup is null or empty. The
                // percent is added to the label, as in "Card fee 2%".
                if (salesOrder.PaymentChargeRate > 0 && salesOrder.PaymentChargeAmount > 0)
                {
                    string chargeName = DataAccess.Instance.GetPaymentModeExtraChargeName(salesOrder.PaymentModeId);
                    if (chargeName == null || chargeName.Length == 0)
                    {
                        chargeName = Properties.Resources.payment_charge;
                    }

                    sb.Append(string.Format("{0} {1}%", chargeName, salesOrder.FPaymentChargePercent).PadRight(printerSetting.GetReceiptSummaryLabelCols()));
                    sb.Append(string.Format("{0}{1}", withCurrency, salesOrder.FPaymentChargeAmount).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                    sb.Append("\n");
                }

                // A blank line and a full-width dash separator come before the grand total.
                sb.Append("\n");

                for (int i = 0; i < printerSetting.NumberCols; i++)
                {
                    sb.Append("-");
                }

                sb.Append("\n");

                // Bold is turned on just for the grand total line and is reset right after it.
                if (isOPOS)
                {
                    if (!printerSetting.NoFormat)
                    {
                        sb.Append("\x001B" + "|bC"); //bold
                    }
                }
                else
                {
                    sb.Append("\x1B" + "E" + "G"); //bold   
                }
                    
                sb.Append(Properties.Resources.grand_total.PadRight(printerSetting.GetReceiptSummaryLabelCols()));

                // Narrow printers show the bare total. Wide printers put in front of it either the
                // order's currency symbol and a space, or withCurrency when "[IDR]" is set.
                if (printerSetting.NumberCols < 32)
                {
                    sb.Append(string.Format("{0}", salesOrder.FTotalAmount).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));

                } else
                {
                    if (withCurrency == "")
                    {
                        sb.Append(string.Format("{0} {1}", salesOrder.CurrencySymbol, salesOrder.FTotalAmount).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                    } else
                    {
                        sb.Append(string.Format("{0}{1}", withCurrency, salesOrder.FTotalAmount).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                    }
                    
                }
                    
                // Restores the normal font after the bold grand total.
                if (isOPOS)
                {
                    if (!printerSetting.NoFormat)
                    {
                        sb.Append("\x001B" + "|N"); //normal
                    }
                }
                else
                {
                    sb.Append("\x1B" + "!" + "\x00"); //normal
                }                

                sb.Append("\n");
                
                
                // A payment mode id above 0 marks a paid order. It gets payment, change, deposit,
                // points, served-by and bottom-queue sections. The else branch below prints only
                // the extras for an unpaid order.
                if (salesOrder.PaymentModeId > 0)
                {
                    // A positive Grab promo amount prints as a negative row above the payment
                    // line.
                    decimal grabFundPromo = salesOrder.GrabFundPromo;
                    if (grabFundPromo > 0)
                    {
                        sb.Append(string.Format("Grab Promo").PadRight(printerSetting.GetReceiptSummaryLabelCols()));
                        sb.Append(string.Format("{0}{1}", withCurrency, NumberFormat.ToString(grabFundPromo * -1)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                        sb.Append("\n");
                    }

                    sb.Append(salesOrder.PaymentModeName.PadRight(printerSetting.GetReceiptSummaryLabelCols()));

                    // The payment line normally shows PaymentAmount. For payment mode id 1 with no
                    // second mode, TenderedAmount is shown instead.
                    decimal amt = salesOrder.PaymentAmount;
                    if (salesOrder.PaymentModeId == 1 && salesOrder.PaymentModeId2 == 0)
                    {
                        amt = salesOrder.TenderedAmount;
                    }
                    // The promo is taken off the shown amount only when the result would not go
                    // negative. For example, 100000 tendered with a 20000 promo shows 80000, but
                    // 10000 with a 20000 promo stays 10000.
                    if (amt - grabFundPromo >= 0)
                    {
                        amt -= grabFundPromo;
                    }

                    // The same width and currency rule as the grand total applies here, and to the
                    // second payment, credit payments and change. PaymentModeName is padded
                    // directly, so a null name throws.
                    if (printerSetting.NumberCols < 32)
                    {
                        sb.Append(string.Format("{0}", NumberFormat.ToString(amt)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                    } else
                    {
                        if (withCurrency == "")
                        {
                            sb.Append(string.Format("{0} {1}", salesOrder.CurrencySymbol, NumberFormat.ToString(amt)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                        } else
                        {
                            sb.Append(string.Format("{0}{1}", withCurrency, NumberFormat.ToString(amt)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                        }
                        
                    }
                        
                    sb.Append("\n");

                    // The reference line appears only when PaymentRef is non-empty.
                    if (salesOrder.PaymentRef != null && salesOrder.PaymentRef.Length > 0)
                    {
                        sb.Append(string.Format("Ref : {0}", salesOrder.PaymentRef));
                        sb.Append("\n");
                    }

                    // The due date shows only when it falls after today's local date. A due date
                    // of today or earlier is left out.
                    if (salesOrder.PaymentDueDate > DateTime.Today)
                    {
                        sb.Append(string.Format("{0} : {1}", Properties.Resources.payment_due_date, salesOrder.PaymentDueDate.ToString("dd MMM yyyy")));
                        sb.Append("\n");
                    }
                    

                    // A second payment mode gets its own amount line and its own optional
                    // reference line.
                    if (salesOrder.PaymentModeId2 > 0)
                    {
                        sb.Append(salesOrder.PaymentModeName2.PadRight(printerSetting.GetReceiptSummaryLabelCols()));


                        if (printerSetting.NumberCols < 32)
                        {
                            sb.Append(string.Format("{0}", NumberFormat.ToString(salesOrder.PaymentAmount2)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                        }
                        else
                        {
                            if (withCurrency == "")
                            {
                                sb.Append(string.Format("{0} {1}", salesOrder.CurrencySymbol, NumberFormat.ToString(salesOrder.PaymentAmount2)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                            }
                            else
                            {
                                sb.Append(string.Format("{0}{1}", withCurrency, NumberFormat.ToString(salesOrder.PaymentAmount2)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                            }

                        }
                            
                        sb.Append("\n");

                        if (salesOrder.PaymentRef2 != null && salesOrder.PaymentRef2.Length > 0)
                        {
                            sb.Append(string.Format("Ref : {0}", salesOrder.PaymentRef2));
                            sb.Append("\n");
                        }
                    }

                    // Each credit payment prints its mode, amount and payment date. The rows
                    // follow the order's CreditPayments list as stored.
                    if (salesOrder.CreditPaymentAmount > 0 && salesOrder.CreditPayments != null)
                    {
                        foreach (CreditPayment cp in salesOrder.CreditPayments)
                        {
                            sb.Append(cp.PaymentModeName.PadRight(printerSetting.GetReceiptSummaryLabelCols()));

                            if (printerSetting.NumberCols < 32)
                            {
                                sb.Append(string.Format("{0}", NumberFormat.ToString(cp.PaymentAmount)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                            }
                            else
                            {
                                if (withCurrency == "")
                                {
                                    sb.Append(string.Format("{0} {1}", salesOrder.CurrencySymbol, NumberFormat.ToString(cp.PaymentAmount)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                                }
                                else
                                {
                                    sb.Append(string.Format("{0}{1}", withCurrency, NumberFormat.ToString(cp.PaymentAmount)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                                }

                            }
                                
                            sb.Append("\n");

                            sb.Append(string.Format("{0} : {1}", Properties.Resources.payment_date, cp.PaymentDate.ToString("dd MMM yyyy")));
                            sb.Append("\n");
                        }

                        // Outstanding is the order total minus all credit paid. For example,
                        // 150000 minus 100000 gives 50000. This row always has a currency prefix,
                        // even on narrow printers.
                        decimal creditBalance = salesOrder.TotalAmount - salesOrder.CreditPaymentAmount;
                        sb.Append(Properties.Resources.outstanding_amount.PadRight(printerSetting.GetReceiptSummaryLabelCols()));
                        if (withCurrency == "")
                        {
                            sb.Append(string.Format("{0} {1}", salesOrder.CurrencySymbol, NumberFormat.ToString(creditBalance)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                        } else
                        {
                            sb.Append(string.Format("{0}{1}", withCurrency, NumberFormat.ToString(creditBalance)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                        }                        
                        sb.Append("\n");


                    }

                    // The change-due row prints only when ChangeAmount is positive.
                    if (salesOrder.ChangeAmount > 0)
                    {
                        sb.Append(Properties.Resources.change_due.PadRight(printerSetting.GetReceiptSummaryLabelCols()));
                        if (printerSetting.NumberCols < 32)
                        {
                            sb.Append(string.Format("{0}", NumberFormat.ToString(salesOrder.ChangeAmount)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                        } else
                        {
                            if (withCurrency == "")
                            {
                                sb.Append(string.Format("{0} {1}", salesOrder.CurrencySymbol, NumberFormat.ToString(salesOrder.ChangeAmount)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                            } else
                            {
                                sb.Append(string.Format("{0}{1}", withCurrency, NumberFormat.ToString(salesOrder.ChangeAmount)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                            }                               
                        }                        
                        sb.Append("\n");
                    }

                    // With "[SUBF]", the active items are split into food, beverage and combo
                    // subtotals. Each item with a product group needs one database lookup.
                    if (printerSetting.Name.Contains("[SUBF]"))
                    {
                        decimal foodAmount = 0;
                        decimal beverageAmount = 0;
                        decimal comboAmount = 0;
                        foreach (SalesOrderItem orderItem in salesOrder.ActiveOrderItems)
                        {
                            bool isFood = false;
                            // An item whose product group name contains "(F)" counts as food. Any
                            // other grouped item, including one whose group is not found, counts
                            // as beverage. An item with no group but a combo id counts as combo.
                            // Items with neither id are not counted anywhere, so the three sums
                            // can be less than the subtotal.
                            if (orderItem.ProductGroupId > 0)
                            {
                                ProductGroup pg = DataAccess.Instance.GetProductGroupById(orderItem.ProductGroupId);
                                if (pg != null && pg.Name != null && pg.Name.Contains("(F)"))
                                {
                                    isFood = true;
                                    foodAmount += orderItem.Amount;
                                }

                                if (!isFood)
                                {
                                    beverageAmount += orderItem.Amount;
                                }
                            }
                            else if (orderItem.ProductComboId > 0)
                            {
                                comboAmount += orderItem.Amount;
                            }
                        }

                        // On wide printers these three rows always use the order's currency
                        // symbol, even when withCurrency is set.
                        sb.Append("\n");
                        sb.Append("FOOD".PadRight(printerSetting.GetReceiptSummaryLabelCols()));
                        if (printerSetting.NumberCols < 32)
                        {
                            sb.Append(string.Format("{0}", NumberFormat.ToString(foodAmount)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                        }
                        else
                        {
                            sb.Append(string.Format("{0} {1}", salesOrder.CurrencySymbol, NumberFormat.ToString(foodAmount)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                        }
                        sb.Append("\n");

                        sb.Append("BEVERAGE".PadRight(printerSetting.GetReceiptSummaryLabelCols()));
                        if (printerSetting.NumberCols < 32)
                        {
                            sb.Append(string.Format("{0}", NumberFormat.ToString(beverageAmount)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                        }
                        else
                        {
                            sb.Append(string.Format("{0} {1}", salesOrder.CurrencySymbol, NumberFormat.ToString(beverageAmount)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                        }
                        sb.Append("\n");

                        sb.Append("COMBO".PadRight(printerSetting.GetReceiptSummaryLabelCols()));
                        if (printerSetting.NumberCols < 32)
                        {
                            sb.Append(string.Format("{0}", NumberFormat.ToString(comboAmount)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                        }
                        else
                        {
                            sb.Append(string.Format("{0} {1}", salesOrder.CurrencySymbol, NumberFormat.ToString(comboAmount)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                        }
                        sb.Append("\n");
                    }
                    

                    // The inclusive-tax block is left out entirely with "[HTX]". isPriceIncludeTax
                    // records whether this block wrote its leading blank line, so the
                    // service-charge block below can avoid adding a second one.
                    bool isPriceIncludeTax = false;
                    if (!printerSetting.Name.Contains("[HTX]"))
                    {
                        bool isNotDeposit = !salesOrder.IsDepositTransaction;
                        var summaryTax = salesOrderExtra?.SummaryTax;
                        // First path: the order's stored tax summary has IsTax11_12 set and the
                        // order is not a deposit transaction. The rate and amounts then come from
                        // that summary rather than from the store.
                        if (summaryTax != null && summaryTax.IsTax11_12 && isNotDeposit)
                        {
                            sb.Append("\n");

                            isPriceIncludeTax = true;
                            // "[HT]" shrinks the block to a single "<inclusive> <TaxName>" line,
                            // with no DPP row and no amounts.
                            if (printerSetting.Name.Contains("[HT]"))
                            {
                                sb.Append(string.Format("{0} {1}", Properties.Resources.inclusive, Store.TaxName));
                            } else
                            {
                                // The rate is stored as a fraction and shown as a percent. For
                                // example, 0.11 becomes 11.
                                var taxRate = NumberFormat.ToString(summaryTax.TaxRate * 100);

                                var dppText = NumberFormat.ToString(salesOrder.GetDPP(Store, printerSetting.Name.Contains("[NOD]"), summaryTax.IsTax11_12));

                                // "[HTD]" hides only the DPP row. The inclusive-tax row still
                                // prints.
                                if (!printerSetting.Name.Contains("[HTD]"))
                                {
                                    sb.Append(string.Format("DPP", Properties.Resources.inclusive, Store.TaxName, taxRate).PadRight(printerSetting.GetReceiptSummaryLabelCols()));
                                    sb.Append(string.Format("{0} {1}", salesOrder.CurrencySymbol, dppText).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                                    sb.Append("\n");
                                }

                                
                                sb.Append(string.Format("{0} {1}{2}", Properties.Resources.inclusive, Store.TaxName, printerSetting.Name.Contains("[HTS%]") ? "" : string.Format(" {0}%", taxRate)).PadRight(printerSetting.GetReceiptSummaryLabelCols()));   
                                // The included tax is cast to int before formatting, which drops
                                // any fraction. For example, 9909.9 prints as 9909.
                                sb.Append(string.Format("{0} {1}", salesOrder.CurrencySymbol, NumberFormat.ToString((int)summaryTax.TaxIncludedAmount)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                                sb.Append("\n");
                            }
                            
                        } else
                        {
                            // Second path: the store's prices include tax and the order has no
                            // separate tax amount. The same deposit-with-customer rule as the tax
                            // row above decides whether anything prints.
                            if (Store.PriceTaxIncluded && salesOrder.TaxAmount == 0)
                            {
                                if (salesOrderExtra == null
                                    || !salesOrderExtra.IsDeposit
                                    || salesOrder.CustomerId <= 0)
                                {
                                    sb.Append("\n");

                                    isPriceIncludeTax = true;
                                    if (printerSetting.Name.Contains("[HT]"))
                                    {
                                        sb.Append(string.Format("{0} {1}", Properties.Resources.inclusive, Store.TaxName));
                                    }
                                    else
                                    {
                                        var taxAmt = salesOrder.GetInclusiveTaxAmount(Store);

                                        if (!printerSetting.Name.Contains("[HTD]"))
                                        {
                                            // DPP is the total minus the inclusive tax, and it is
                                            // 0 when the tax is 0. For example, a total of 111000
                                            // with 11000 tax gives 100000.
                                            var dpp = taxAmt == 0 ? 0 : salesOrder.TotalAmount - taxAmt;

                                            sb.Append(string.Format("DPP", Properties.Resources.inclusive, Store.TaxName, NumberFormat.ToString(Store.TaxRate * 100)).PadRight(printerSetting.GetReceiptSummaryLabelCols()));
                                            sb.Append(string.Format("{0} {1}", salesOrder.CurrencySymbol, NumberFormat.ToString(dpp)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                                            sb.Append("\n");
                                        }

                                        

                                        sb.Append(string.Format("{0} {1}{2}", Properties.Resources.inclusive, Store.TaxName, printerSetting.Name.Contains("[HTS%]") ? "" : string.Format(" {0}%", NumberFormat.ToString(Store.TaxRate * 100))).PadRight(printerSetting.GetReceiptSummaryLabelCols()));
                                        sb.Append(string.Format("{0} {1}", salesOrder.CurrencySymbol, NumberFormat.ToString(taxAmt)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                                        sb.Append("\n");
                                    }
                                }
                                    
                            }
                        }
                    }
                       
                    
                    // A service charge folded into prices is backed out of the total, using
                    // ServiceChargeNoFlag as a fraction. This section prints when that fraction is
                    // positive and the store has PriceServiceChargeIncluded set.
                    if (Store.PriceServiceChargeIncluded && Store.ServiceChargeNoFlag > 0)
                    {
                        if (!isPriceIncludeTax)
                        {
                            sb.Append("\n");
                        }

                        // For example, a total of 105000 at 0.05 gives a base of 100000 and a
                        // service charge of 5000. Both the percent and the amount are floored, so
                        // 0.075 shows as 7%, and 4761.90 prints as 4761.
                        decimal tot = salesOrder.TotalAmount / (1 + Store.ServiceChargeNoFlag);
                        decimal svcTot = salesOrder.TotalAmount - tot;
                        sb.Append(string.Format("{0} {1}", Properties.Resources.service_charge_include_text, string.Format("{0}%", NumberFormat.ToString(Math.Floor(Store.ServiceChargeNoFlag * 100)))).PadRight(printerSetting.GetReceiptSummaryLabelCols()));
                        sb.Append(string.Format("{0} {1}", salesOrder.CurrencySymbol, NumberFormat.ToString(Math.Floor(svcTot))).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                        sb.Append("\n");
                    }

                    // The item count uses the quantity summed earlier from the unmerged active
                    // items.
                    if (Store.ReceiptPrintNumberItems)
                    {
                        string totalItemQtyString = string.Format("{0}: {1}", Properties.Resources.number_of_items, NumberFormat.ToString(totalItemQty));

                        sb.Append("\n");
                        sb.Append(totalItemQtyString);
                        sb.Append("\n");
                    }

                    // Order notes print as a separate paragraph with blank lines around them.
                    if (salesOrder.Notes != null && salesOrder.Notes.Length > 0)
                    {
                        sb.Append("\n");
                        sb.Append(salesOrder.Notes);
                        sb.Append("\n");
                    }


                    // Collection info is appended with no trailing newline. The next section or
                    // the footer supplies one.
                    string collectionInfo = salesOrder.FCollectionInfo;
                    if (collectionInfo != null && collectionInfo.Length > 0)
                    {
                        sb.Append("\n");
                        sb.Append(collectionInfo);
                    }

                    // Shipping block: a label line, then the recipient with the phone in
                    // parentheses if both exist, then the address, subdistrict and city each on
                    // their own line.
                    if (salesOrder.ShippingAddress != null && salesOrder.ShippingAddress.Length > 0)
                    {
                        sb.Append("\n");
                        sb.Append(string.Format("{0} :", Properties.Resources.shipping_to));
                        if (salesOrder.ShippingTo != null && salesOrder.ShippingTo.Length > 0)
                        {
                            sb.Append("\n");
                            if (salesOrder.ShippingPhone != null && salesOrder.ShippingPhone.Length > 0)
                            {
                                sb.Append(string.Format("{0} ({1})", salesOrder.ShippingTo, salesOrder.ShippingPhone));
                            } else
                            {
                                sb.Append(string.Format("{0}", salesOrder.ShippingTo));
                            }
                        }
                        sb.Append("\n");
                        sb.Append(string.Format("{0}", salesOrder.ShippingAddress));
                        if (salesOrder.ShippingSubdistrictName != null && salesOrder.ShippingSubdistrictName.Length > 0)
                        {
                            sb.Append("\n");
                            sb.Append(string.Format("{0}", salesOrder.ShippingSubdistrictName));
                        }
                        if (salesOrder.ShippingCityName != null && salesOrder.ShippingCityName.Length > 0)
                        {
                            sb.Append("\n");
                            sb.Append(string.Format("{0}", salesOrder.ShippingCityName));
                        }
                        // The postal code goes on the same line as the city, or on the address
                        // line when there is no city. For example, a city and postal code print as
                        // "City 12345".
                        if (salesOrder.ShippingPostalCode != null && salesOrder.ShippingPostalCode.Length > 0)
                        {
                            sb.Append(string.Format(" {0}", salesOrder.ShippingPostalCode));
                        }
                        sb.Append("\n");
                    }

                    // The deposit summary needs a deposit flag, a customer id above 0 and a
                    // non-null DepositSummary. The amounts are read through
                    // DepositSummaryConverter.
                    if (salesOrderExtra != null
                        && salesOrderExtra.IsDeposit 
                        && salesOrder.CustomerId > 0
                        && salesOrderExtra.DepositSummary != null)
                    {
                        sb.Append("\n");

                        DepositSummary depoSum = salesOrderExtra.DepositSummaryConverter;
                        sb.Append(Properties.Resources.begining_deposit.PadRight(printerSetting.GetReceiptSummaryLabelCols()));
                        sb.Append(string.Format("{0}", NumberFormat.ToString(depoSum.Beginning)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                        sb.Append("\n");

                        // The middle row is labeled as redeemed deposit only when the payment mode
                        // name is exactly "Deposit", compared case-sensitively. Any other name
                        // labels it as top-up.
                        string depositTitle = salesOrder.PaymentModeName == "Deposit" ? Properties.Resources.redeemed_deposit : Properties.Resources.top_up;
                        sb.Append(depositTitle.PadRight(printerSetting.GetReceiptSummaryLabelCols()));
                        sb.Append(string.Format("{0}", NumberFormat.ToString(depoSum.Topup )).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                        sb.Append("\n");

                        sb.Append(Properties.Resources.total_deposit.PadRight(printerSetting.GetReceiptSummaryLabelCols()));
                        sb.Append(string.Format("{0}", NumberFormat.ToString(depoSum.Balance)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                        sb.Append("\n");
                           

                    }

                    // Loyalty points show only for stores with WithLpoint, orders with a customer,
                    // and printers without "[HLP]". Within that, at least one of the beginning or
                    // balance point values must be positive.
                    if (Store.WithLpoint
                        && salesOrder.CustomerId > 0
                        && !printerSetting.Name.Contains("[HLP]"))
                    {
                        if (salesOrder.BeginningPoints > 0 || salesOrder.BalancePoints > 0)
                        {
                            sb.Append("\n");
                            sb.Append(Properties.Resources.beginning_points.PadRight(printerSetting.GetReceiptSummaryLabelCols()));
                            sb.Append(string.Format("{0}", NumberFormat.ToString(salesOrder.BeginningPoints)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                            sb.Append("\n");

                            sb.Append(Properties.Resources.earned_points.PadRight(printerSetting.GetReceiptSummaryLabelCols()));
                            sb.Append(string.Format("{0}", NumberFormat.ToString(salesOrder.EarnedPoints)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                            sb.Append("\n");

                            // The redeemed-points row is skipped when no points were redeemed. The
                            // beginning, earned and total rows still print.
                            if (salesOrder.RedeemedPoints > 0)
                            {
                                sb.Append(Properties.Resources.redeemed_points.PadRight(printerSetting.GetReceiptSummaryLabelCols()));
                                sb.Append(string.Format("{0}", NumberFormat.ToString(salesOrder.RedeemedPoints)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                                sb.Append("\n");
                            }

                            sb.Append(Properties.Resources.total_points.PadRight(printerSetting.GetReceiptSummaryLabelCols()));
                            sb.Append(string.Format("{0}", NumberFormat.ToString(salesOrder.BalancePoints)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                            sb.Append("\n");
                        }


                    }

                    // Served-by also prints when the store does not track servers, as long as the
                    // server id differs from the cashier id.
                    if (Store.TrackServer || salesOrder.ServeById != salesOrder.CashierId)
                    {
                        sb.Append("\n");
                        sb.Append(string.Format("{0} : {1}", Properties.Resources.served_by, salesOrder.ServeByName));
                        sb.Append("\n");
                    }

                    // With "[QB]", the queue number moves here from the bold block near the top.
                    // The condition matches the one at that block, except that here an empty
                    // remark is not checked for separately.
                    if (printerSetting.Name.Contains("[QB]")
                        && Store.RestoMode
                        && (salesOrder.Remark != null
                           && (salesOrder.Remark.Contains("DINE-IN")
                           || salesOrder.Remark.Contains("TAKE-AWAY")
                           || salesOrder.Remark.Contains("DELIVERY")
                           || salesOrder.Remark.Contains("GOFOOD")
                           || salesOrder.Remark.Contains("GRABFOOD")
                           || salesOrder.Remark.Contains("SHOPEEFOOD")
                           || salesOrder.Remark.Contains("TRAVELOKA-EATS"))
                           || ((salesOrder.TableNo != null && salesOrder.TableNo.Length > 0) || Store.WithQueue)))
                    {
                        // The bottom queue block is centered but, unlike the top block, not bold.
                        if (isOPOS)
                        {
                            if (!printerSetting.NoFormat)
                            {
                                sb.Append("\x001B" + "|N"); //normal
                                sb.Append("\x001B" + "|cA"); //center
                            }
                        }
                        else
                        {
                            sb.Append("\x1B" + "a1"); //center
                        }
                            
                        if (salesOrder.TableNo != null && salesOrder.TableNo.Length > 0)
                        {
                            if ((salesOrder.Remark == null
                                 || !(salesOrder.Remark.Contains("DINE-IN")
                                   && salesOrder.Remark.Contains("TAKE-AWAY")
                                   && salesOrder.Remark.Contains("DELIVERY")
                                   && salesOrder.Remark.Contains("GOFOOD")
                                   && salesOrder.Remark.Contains("GRABFOOD")
                                   && salesOrder.Remark.Contains("SHOPEEFOOD")
                                   && salesOrder.Remark.Contains("TRAVELOKA-EATS")))
                                 && Store.WithQueue
                                 && Utility.GetQueueNo(Store, salesOrder).Length > 0)
                            {
                                if (printerSetting.Name.Contains("[Q*]"))
                                {
                                    sb.Append(string.Format("\nQ No.\n{0} ({1})\n", Utility.GetQueueNoMasking(Store, salesOrder), salesOrder.TableNo));
                                } else
                                {
                                    sb.Append(string.Format("\nQ No.\n{0} ({1})\n", Utility.GetQueueNo(Store, salesOrder), salesOrder.TableNo));
                                }
                                    
                            }    
                        } else if (Store.WithQueue
                                 && Utility.GetQueueNo(Store, salesOrder).Length > 0)
                        {
                            if (salesOrder.Remark != null
                                && (salesOrder.Remark.Contains("DINE-IN")
                                  || salesOrder.Remark.Contains("TAKE-AWAY")
                                  || salesOrder.Remark.Contains("DELIVERY")
                                  || salesOrder.Remark.Contains("GOFOOD")
                                  || salesOrder.Remark.Contains("GRABFOOD")
                                  || salesOrder.Remark.Contains("SHOPEEFOOD")
                                  || salesOrder.Remark.Contains("TRAVELOKA-EATS")))
                            {
                                if (printerSetting.Name.Contains("[Q*]"))
                                {
                                    sb.Append(string.Format("\nQ No.\n{0} ({1})\n", Utility.GetQueueNoMasking(Store, salesOrder), salesOrder.Remark));
                                } else
                                {
                                    sb.Append(string.Format("\nQ No.\n{0} ({1})\n", Utility.GetQueueNo(Store, salesOrder), salesOrder.Remark));
                                }
                                    
                            } else
                            {
                                if (printerSetting.Name.Contains("[Q*]"))
                                {
                                    sb.Append(string.Format("\nQ No.\n{0}\n", Utility.GetQueueNoMasking(Store, salesOrder)));
                                } else
                                {
                                    sb.Append(string.Format("\nQ No.\n{0}\n", Utility.GetQueueNo(Store, salesOrder)));
                                }
                                    
                            }
                                
                        }
                    }

                }
                else
                {
                    // Unpaid orders, with no payment mode, get only the category subtotals, item
                    // count, notes, collection info and shipping address. Payment, change,
                    // deposit, points, served-by and queue lines are left out.
                    if (printerSetting.Name.Contains("[SUBF]"))
                    {
                        decimal foodAmount = 0;
                        decimal beverageAmount = 0;
                        decimal comboAmount = 0;
                        foreach (SalesOrderItem orderItem in salesOrder.ActiveOrderItems)
                        {
                            bool isFood = false;
                            if (orderItem.ProductGroupId > 0)
                            {
                                ProductGroup pg = DataAccess.Instance.GetProductGroupById(orderItem.ProductGroupId);
                                if (pg != null && pg.Name != null && pg.Name.Contains("(F)"))
                                {
                                    isFood = true;
                                    foodAmount += orderItem.Amount;
                                }

                                if (!isFood)
                                {
                                    beverageAmount += orderItem.Amount;
                                }
                            }
                            else if (orderItem.ProductComboId > 0)
                            {
                                comboAmount += orderItem.Amount;
                            }
                        }

                        sb.Append("\n");
                        sb.Append("FOOD".PadRight(printerSetting.GetReceiptSummaryLabelCols()));
                        if (printerSetting.NumberCols < 32)
                        {
                            sb.Append(string.Format("{0}", NumberFormat.ToString(foodAmount)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                        }
                        else
                        {
                            // In this branch the wide-printer category rows do use withCurrency
                            // when it is set, and fall back to the currency symbol otherwise.
                            if (withCurrency == "")
                            {
                                sb.Append(string.Format("{0} {1}", salesOrder.CurrencySymbol, NumberFormat.ToString(foodAmount)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                            }
                            else
                            {
                                sb.Append(string.Format("{0}{1}", withCurrency, NumberFormat.ToString(foodAmount)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                            }
                        }
                        sb.Append("\n");

                        sb.Append("BEVERAGE".PadRight(printerSetting.GetReceiptSummaryLabelCols()));
                        if (printerSetting.NumberCols < 32)
                        {
                            sb.Append(string.Format("{0}", NumberFormat.ToString(beverageAmount)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                        }
                        else
                        {
                            if (withCurrency == "")
                            {
                                sb.Append(string.Format("{0} {1}", salesOrder.CurrencySymbol, NumberFormat.ToString(beverageAmount)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                            }
                            else
                            {
                                sb.Append(string.Format("{0}{1}", withCurrency, NumberFormat.ToString(beverageAmount)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                            }
                        }
                        sb.Append("\n");

                        sb.Append("COMBO".PadRight(printerSetting.GetReceiptSummaryLabelCols()));
                        if (printerSetting.NumberCols < 32)
                        {
                            sb.Append(string.Format("{0}", NumberFormat.ToString(comboAmount)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                        }
                        else
                        {
                            if (withCurrency == "")
                            {
                                sb.Append(string.Format("{0} {1}", salesOrder.CurrencySymbol, NumberFormat.ToString(comboAmount)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                            }
                            else
                            {
                                sb.Append(string.Format("{0}{1}", withCurrency, NumberFormat.ToString(comboAmount)).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
                            }
                        }
                        sb.Append("\n");
                    }


                    // Same item count as in the paid branch, taken from the unmerged quantity sum.
                    if (Store.ReceiptPrintNumberItems)
                    {
                        string totalItemQtyString = string.Format("{0}: {1}", Properties.Resources.number_of_items, NumberFormat.ToString(totalItemQty));

                        sb.Append("\n");
                        sb.Append(totalItemQtyString);
                        sb.Append("\n");
                    }

                    if (salesOrder.Notes != null
                        && salesOrder.Notes.Length > 0)
                    {
                        sb.Append("\n");
                        sb.Append(salesOrder.Notes);
                        sb.Append("\n");
                    }

                    // Collection info is again appended without a trailing newline.
                    string collectionInfo = salesOrder.FCollectionInfo;
                    if (collectionInfo != null && collectionInfo.Length > 0)
                    {
                        sb.Append("\n");
                        sb.Append(collectionInfo);
                        
                    }

                    // Same shipping layout as in the paid branch, with the postal code sharing the
                    // last address line.
                    if (salesOrder.ShippingAddress != null && salesOrder.ShippingAddress.Length > 0)
                    {
                        sb.Append("\n");
                        sb.Append(string.Format("{0} :", Properties.Resources.shipping_to));

                        if (salesOrder.ShippingTo != null && salesOrder.ShippingTo.Length > 0)
                        {
                            sb.Append("\n");
                            if (salesOrder.ShippingPhone != null && salesOrder.ShippingPhone.Length > 0)
                            {
                                sb.Append(string.Format("{0} ({1})", salesOrder.ShippingTo, salesOrder.ShippingPhone));
                            }
                            else
                            {
                                sb.Append(string.Format("{0}", salesOrder.ShippingTo));
                            }
                        }
                        sb.Append("\n");
                        sb.Append(string.Format("{0}", salesOrder.ShippingAddress));

                        if (salesOrder.ShippingSubdistrictName != null && salesOrder.ShippingSubdistrictName.Length > 0)
                        {
                            sb.Append("\n");
                            sb.Append(string.Format("{0}", salesOrder.ShippingSubdistrictName));
                        }
                        if (salesOrder.ShippingCityName != null && salesOrder.ShippingCityName.Length > 0)
                        {
                            sb.Append("\n");
                            sb.Append(string.Format("{0}", salesOrder.ShippingCityName));
                        }
                        if (salesOrder.ShippingPostalCode != null && salesOrder.ShippingPostalCode.Length > 0)
                        {
                            sb.Append(string.Format(" {0}", salesOrder.ShippingPostalCode));
                        }
                        sb.Append("\n");
                    }




                }

                // The footer is centered. For OPOS printers, the font is also reset to normal
                // first.
                if (Store.ReceiptFooter != null
                    && Store.ReceiptFooter.Length > 0)
                {
                    if (isOPOS)
                    {
                        if (!printerSetting.NoFormat)
                        {
                            sb.Append("\x001B" + "|N");
                            sb.Append("\x001B" + "|cA"); //center
                        }
                    }
                    else
                    {
                        sb.Append("\x1B" + "a1"); //center   
                    }
                     
                    sb.Append("\n");
                    sb.Append(Store.ReceiptFooter);
                }


                // Paper feed. Without "[-T3]", three newlines are added. "[T3]" adds three more
                // and a single dash, so a "[T3]" printer gets six newlines and "-", while "[-T3]"
                // alone gets none.
                if (!printerSetting.Name.Contains("[-T3]"))
                {
                    sb.Append("\n");
                    sb.Append("\n");
                    sb.Append("\n");
                }

                if (printerSetting.Name.Contains("[T3]"))
                {
                    sb.Append("\n");

                    sb.Append("\n");

                    sb.Append("\n");
                    sb.Append("-");
                }

                // The OPOS cut sequence is appended even when NoFormat is set. Non-OPOS output
                // gets no cut sequence from this method.
                if (isOPOS)
                {
                    sb.Append("\x001B" + "|fP"); //cut
                }    

                // The finished text is written to the text log before it is returned, so the log
                // matches exactly what the caller receives.
                if (sb.Length > 0)
                {
                    MyTextLog.Write(sb.ToString());
                }
                // The string includes all control sequences. The caller sends it as it is.
                return sb.ToString();
            }
            catch (Microsoft.PointOfService.PosControlException)
            {
                // An OPOS control failure while building gives an empty string. Nothing is logged,
                // so an empty return is the caller's only sign that building failed.
                return "";
            }
            catch(Exception)
            {
                // Any other failure also returns an empty string. This includes null names being
                // upper-cased or padded, JSON errors, and a negative PadLeft width.
                return "";
            }
        }
    }
}
