/*
 * Builds printer output for refund receipts and kitchen order slips, and decides which order slips
 * a printer should receive. PrintReturnData assembles a whole refund receipt as one string. For
 * each section it picks either OPOS escape sequences or raw printer escape codes, and it sizes
 * columns with the PrinterSetting width helpers. The three CanPrint methods and
 * PopulateOrderItemReceiptGroupTextData share one filter rule: a printer's comma-separated
 * ValidProductGroupIds limits it to items, or combo components, whose ProductGroupId is listed,
 * and an empty or null list means no limit. Tags in the printer name such as [HA], [UOM], [WL] and
 * AXQ switch layout options. PrintDrawingLine draws one text line on a GDI+ page and moves a
 * shared vertical position down.
 */
using Microsoft.PointOfService;
using Newtonsoft.Json;
using MelbeZa.Data;
using MelbeZa.Helper;
using MelbeZa.Model;
using MelbeZa.Model.db;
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
    /// Returns the full refund receipt text for one SalesReturn, ready to send to the printer.
    /// isOPOS chooses OPOS escape sequences (suppressed when printerSetting.NoFormat is set) or raw
    /// codes. isCheckOrder only changes the two header labels. isReprint adds a marker line. Layout
    /// switches at 32 columns: narrower printers stack the date and cashier without labels. Store
    /// settings on this view model decide compact rows, notes, order number and combo visibility.
    /// </summary>
    protected string PrintReturnData(
      PrinterSetting printerSetting,
      SalesReturn salesReturn,
      bool isCheckOrder,
      bool isOPOS,
      bool isReprint)
    {
      // Every exception, including a JSON parse failure or a missing field deep in the item loop,
      // lands in the catch blocks below. In that case the caller gets an empty string rather than
      // a partial receipt.
      try
      {
        StringBuilder printString = new StringBuilder();
        // With OPOS, NoFormat drops every escape sequence, so the receipt is plain text. The
        // raw-code branch always writes its codes.
        if (isOPOS)
        {
          if (!printerSetting.NoFormat)
          {
            printString.Append("\x001b|N");
            printString.Append("\x001b|cA");
          }
        }
        else
        {
          // Raw-code opening sequence for non-OPOS printers. The same pair is written again after
          // the voided banner to restore the header style.
          printString.Append("\x001b!\0\r\x001bc6\x0001\x001bR3\r\n");
          printString.Append("\x001ba1");
        }
        // Status "X" marks a voided return. The banner is printed in the larger style, and then
        // the opening header style is restored so the following lines are not enlarged.
        if (salesReturn.Status != null && salesReturn.Status.Equals("X"))
        {
          if (isOPOS)
          {
            if (!printerSetting.NoFormat)
            {
              printString.Append("\x001b|2C");
            }
          }
          else
          {
            printString.Append("\x001b!$");
          }
          printString.Append(MelbeZa.Properties.Resources.voided);
          if (isOPOS)
          {
            if (!printerSetting.NoFormat)
            {
              printString.Append("\x001b|N");
              printString.Append("\x001b|cA");
            }
          }
          else
          {
            printString.Append("\x001b!\0\r\x001bc6\x0001\x001bR3\r\n");
            printString.Append("\x001ba1");
          }
          printString.Append("\n");
        }
        // The reprint marker and the REFUND title sit in the header block that the opening codes
        // set up.
        if (isReprint)
        {
          printString.Append("(REPRINT)");
          printString.Append("\n");
        }
        printString.Append("R E F U N D");
        printString.Append("\n");
        // The store header is printed only when it is non-empty. The blank lines after it are
        // written either way.
        if (this.Store.ReceiptHeader != null && this.Store.ReceiptHeader.Length > 0)
        {
          printString.Append(this.Store.ReceiptHeader);
        }
        printString.Append("\n\n");
        // Ends the header block. From here on the body uses the normal style and, on raw printers,
        // its own alignment code.
        if (isOPOS)
        {
          if (!printerSetting.NoFormat)
          {
            printString.Append("\x001b|N");
          }
        }
        else
        {
          printString.Append("\x001ba0");
        }
        // Check orders and ordinary returns differ only in the labels above the time and cashier:
        // order time and served by versus sale time and cashier. On narrow printers both cases
        // print the same unlabeled lines.
        if (isCheckOrder)
        {
          // Example: a 24-column printer gets the date on one line and the cashier on the next. A
          // 42-column printer gets a label row and a value row, each split into left and right
          // columns by GetReceiptHeaderLeftCols and GetReceiptHeaderRightCols.
          if (printerSetting.NumberCols < 32)
          {
            printString.Append(salesReturn.ReturnTime.ToString("MMM dd, yyyy HH:mm"));
            printString.Append("\n");
            printString.Append(salesReturn.FCashierName);
          }
          else
          {
            printString.Append(MelbeZa.Properties.Resources.order_time.PadRight(printerSetting.GetReceiptHeaderLeftCols()));
            printString.Append(MelbeZa.Properties.Resources.served_by.PadLeft(printerSetting.GetReceiptHeaderRightCols()));
            printString.Append("\n");
            printString.Append(salesReturn.ReturnTime.ToString("MMM dd, yyyy HH:mm").PadRight(printerSetting.GetReceiptHeaderLeftCols()));
            printString.Append(salesReturn.FCashierName.PadLeft(printerSetting.GetReceiptHeaderRightCols()));
          }
        }
        else if (printerSetting.NumberCols < 32)
        {
          printString.Append(salesReturn.ReturnTime.ToString("MMM dd, yyyy HH:mm"));
          printString.Append("\n");
          printString.Append(salesReturn.FCashierName);
        }
        else
        {
          printString.Append(MelbeZa.Properties.Resources.sale_time.PadRight(printerSetting.GetReceiptHeaderLeftCols()));
          printString.Append(MelbeZa.Properties.Resources.cashier.PadLeft(printerSetting.GetReceiptHeaderRightCols()));
          printString.Append("\n");
          printString.Append(salesReturn.ReturnTime.ToString("MMM dd, yyyy HH:mm").PadRight(printerSetting.GetReceiptHeaderLeftCols()));
          printString.Append(salesReturn.FCashierName.PadLeft(printerSetting.GetReceiptHeaderRightCols()));
        }
        printString.Append("\n\n");
        // The customer line appears only for a non-null, non-empty name.
        if (salesReturn.CustomerName != null)
        {
          string customerName = salesReturn.CustomerName;
          if (customerName.Length > 0)
          {
            printString.Append(string.Format("{0} : {1}", MelbeZa.Properties.Resources.customer, customerName));
            printString.Append("\n\n");
          }
        }
        // The order number is printed as "#" plus OrderNo when it is present and the store does
        // not hide it. On narrow printers it gets its own newline, so a blank line follows it.
        // Otherwise the left header column is padded with spaces.
        if (salesReturn.OrderNo != null && salesReturn.OrderNo.Length > 0 && !this.Store.HideOrderNo)
        {
          if (printerSetting.NumberCols < 32)
          {
            printString.Append(string.Format("#{0}", salesReturn.OrderNo));
            printString.Append("\n");
          }
          else
            printString.Append(string.Format("#{0}", salesReturn.OrderNo).PadRight(printerSetting.GetReceiptHeaderLeftCols()));
        }
        else
          printString.Append(string.Format("").PadRight(printerSetting.GetReceiptHeaderLeftCols()));
        printString.Append("\n");
        // The divider is always exactly NumberCols dashes wide, so it spans the configured paper
        // width.
        for (int index = 0; index < printerSetting.NumberCols; ++index)
          printString.Append("-");
        printString.Append("\n");
        printString.Append(MelbeZa.Properties.Resources.item.PadRight(printerSetting.GetReceiptSummaryLabelCols()));
        printString.Append(MelbeZa.Properties.Resources.amount.PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
        printString.Append("\n");
        for (int index = 0; index < printerSetting.NumberCols; ++index)
          printString.Append("-");
        printString.Append("\n");
        // A null ReturnItems list skips every item row, but the dividers and totals are still
        // printed.
        if (salesReturn.ReturnItems != null)
        {
          salesReturn.ReturnItems.Sum(x => x.Qty);
          foreach (SalesReturnItem returnItem in salesReturn.ReturnItems)
          {
            // Compact mode puts each item on a single row with quantity, name and amount in fixed
            // column widths. The name, including any variant, is cut down when it is longer than
            // the item column.
            if (this.Store.ReceiptCompact)
            {
              string itemName = returnItem.ItemName;
              if (returnItem.ItemVariantName != null && returnItem.ItemVariantName.Length > 0)
              {
                itemName = string.Format("{0} - {1}", returnItem.ItemName, returnItem.ItemVariantName);
              }
              if (itemName.Length > printerSetting.GetReceiptCompactItemCols())
                itemName = itemName.Substring(0, printerSetting.GetReceiptCompactItemCols() - 1);
              printString.Append(string.Format("{0} ", returnItem.FQty).PadLeft(printerSetting.GetReceiptCompactQtyCols()));
              printString.Append(string.Format("{0}", itemName).PadRight(printerSetting.GetReceiptCompactItemCols()));
              printString.Append(string.Format("{0}", returnItem.Amount).PadLeft(printerSetting.GetReceiptCompactAmountCols()));
              printString.Append("\n");
            }
            else
            {
              // In full mode the preformatted FItemName is preferred. Otherwise the name and
              // variant go on two lines, followed by serial number and note lines, and then a
              // price/quantity/amount row.
              string fitemName = returnItem.FItemName;
              if (fitemName != "")
              {
                printString.Append(fitemName);
              }
              else if (returnItem.ItemVariantName != null && returnItem.ItemVariantName.Length > 0)
              {
                printString.Append(string.Format("{0}\n{1}", returnItem.ItemName, returnItem.ItemVariantName));
              }
              else
              {
                printString.Append(returnItem.ItemName);
              }
              printString.Append("\n");
              if (returnItem.SerialNo != null && returnItem.SerialNo.Length > 0)
              {
                printString.Append(string.Format("{0} : {1}", MelbeZa.Properties.Resources.serial_no, returnItem.SerialNo));
                printString.Append("\n");
              }
              // Item notes print in non-restaurant mode always, and in restaurant mode only when
              // ReceiptPrintItemNotes is on.
              if (!this.Store.RestoMode || this.Store.ReceiptPrintItemNotes)
              {
                if (returnItem.Note != null && returnItem.Note.Length > 0)
                {
                  printString.Append(returnItem.Note);
                  printString.Append("\n");
                }
              }
              // A printer whose name contains [HA] shows the add-on price folded into the item
              // price. The same tag suppresses the separate add-on rows further down, so each
              // add-on amount appears in only one place.
              if (!printerSetting.Name.Contains("[HA]"))
              {
                printString.Append(string.Format("{0} ", returnItem.FPrice).PadLeft(printerSetting.GetReceiptItemPriceCols()));
              }
              else
              {
                printString.Append(string.Format("{0} ", returnItem.FAddOnPrice + returnItem.FPrice).PadLeft(printerSetting.GetReceiptItemPriceCols()));
              }
              // With [UOM] in the printer name, the unit of measure is read from the product's
              // Extra JSON and printed after the quantity. Product ids of 1 or less skip the
              // database lookup.
              if (printerSetting.Name.Contains("[UOM]"))
              {
                string uom = null;
                if (returnItem.ProductId > 1L)
                {
                  Product productById = DataAccess.Instance.GetProductById(returnItem.ProductId);
                  if (productById != null)
                    uom = JsonConvert.DeserializeObject<ProductExtra>(productById.Extra).Uom;
                }
                if (uom != null && uom.Length > 0)
                  printString.Append(string.Format("x{0} {1}", returnItem.FQty, uom).PadRight(printerSetting.GetReceiptItemQtyCols()));
                else
                  printString.Append(string.Format("x{0}", returnItem.FQty).PadRight(printerSetting.GetReceiptItemQtyCols()));
              }
              else
                printString.Append(string.Format("x{0}", returnItem.FQty).PadRight(printerSetting.GetReceiptItemQtyCols()));
              printString.Append(string.Format("{0}", returnItem.Amount).PadLeft(printerSetting.GetReceiptItemAmountCols()));
              printString.Append("\n");
            }
            // Combo components are listed under the item unless the store hides them. Each line
            // reads quantity, "x", name, an "(+price)" suffix only when AdditionalPrice is
            // positive, and the variant in parentheses when there is one.
            if (!this.Store.ReceiptHideComboItems && returnItem.ReturnItemProducts != null && returnItem.ReturnItemProducts.Count > 0)
            {
              foreach (SalesReturnItemProduct returnItemProduct in returnItem.ReturnItemProducts)
              {
                if (returnItemProduct.ItemVariantName != null && returnItemProduct.ItemVariantName.Length > 0)
                {
                  string additionalPriceText = returnItemProduct.AdditionalPrice > 0M ? string.Format("(+{0})", NumberFormat.ToString(returnItemProduct.AdditionalPrice)) : "";
                  string componentLine = string.Format("{0}x {1}{2} ({3})", NumberFormat.ToString3(returnItemProduct.Qty), returnItemProduct.ItemName, additionalPriceText, returnItemProduct.ItemVariantName);
                  printString.Append(componentLine);
                }
                else
                {
                  string additionalPriceText = returnItemProduct.AdditionalPrice > 0M ? string.Format("(+{0})", NumberFormat.ToString(returnItemProduct.AdditionalPrice)) : "";
                  string componentLine = string.Format("{0}x {1}{2}", NumberFormat.ToString3(returnItemProduct.Qty), returnItemProduct.ItemName, additionalPriceText);
                  printString.Append(componentLine);
                }
                printString.Append("\n");
              }
            }
            // Separate add-on rows are printed only when the printer is not tagged [HA]. Each row
            // shows +price in the price column and quantity and name in the combined
            // quantity/amount width.
            if (!printerSetting.Name.Contains("[HA]") && returnItem.ReturnItemAddons != null && returnItem.ReturnItemAddons.Count > 0)
            {
              foreach (SalesReturnItemAddOn returnItemAddon in returnItem.ReturnItemAddonsFilled)
              {
                string addonQty = NumberFormat.ToString3(returnItemAddon.Qty);
                printString.Append(string.Format("+{0} ", returnItemAddon.Price).PadLeft(printerSetting.GetReceiptItemPriceCols()));
                printString.Append(string.Format("x{0} {1}", addonQty, returnItemAddon.Name).PadRight(printerSetting.GetReceiptItemQtyAmountCols()));
                printString.Append("\n");
              }
            }
            // The discount label defaults to "Disc." and is replaced by the voucher name stored in
            // the item's Extra JSON when one is set.
            if (returnItem.DiscountAmount > 0M)
            {
              string discountLabel = "Disc.";
              if (returnItem.Extra != null && returnItem.Extra.Length > 0)
              {
                SalesOrderItemExtra orderItemExtra = JsonConvert.DeserializeObject<SalesOrderItemExtra>(returnItem.Extra);
                if (orderItemExtra.DiscountVoucherName != null && orderItemExtra.DiscountVoucherName.Length > 0)
                  discountLabel = orderItemExtra.DiscountVoucherName;
              }
              // Example: amount 5 and rate 10 print "Disc. -5 (10)%". With a rate of 0 only "Disc.
              // -5" is printed.
              if (returnItem.DiscountRate > 0M)
                printString.Append(string.Format("{0} -{1} ({2})%", discountLabel, returnItem.DiscountAmount, returnItem.DiscountRate));
              else
                printString.Append(string.Format("{0} -{1}", discountLabel, returnItem.DiscountAmount));
              printString.Append("\n");
            }
          }
        }
        for (int index = 0; index < printerSetting.NumberCols; ++index)
          printString.Append("-");
        printString.Append("\n");
        // The summary rows reuse the label and amount widths of the Item/Amount heading, so the
        // totals line up under the Amount column.
        printString.Append(MelbeZa.Properties.Resources.subtotal.PadRight(printerSetting.GetReceiptSummaryLabelCols()));
        printString.Append(NumberFormat.ToString(salesReturn.SubtotalAmount).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
        printString.Append("\n");
        if (salesReturn.AdditionalAmount > 0M)
        {
          string additionalDescription = salesReturn.AdditionalDescription;
          printString.Append(string.Format("{0} {1}%", additionalDescription, salesReturn.AdditionalAmount).PadRight(printerSetting.GetReceiptSummaryLabelCols()));
          printString.Append(string.Format("{0}", salesReturn.AdditionalAmount).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
          printString.Append("\n");
        }
        printString.Append("\n");
        // The grand total line is wrapped in the emphasis code for the current mode and then reset
        // to normal just after the amount.
        if (isOPOS)
        {
          if (!printerSetting.NoFormat)
            printString.Append("\x001b|bC");
        }
        else
          printString.Append("\x001bEG");
        printString.Append(MelbeZa.Properties.Resources.grand_total.PadRight(printerSetting.GetReceiptSummaryLabelCols()));
        // Wide printers put the currency symbol before the total. On narrow printers only the
        // formatted total fits the amount column.
        if (printerSetting.NumberCols < 32)
        {
          printString.Append(string.Format("{0}", salesReturn.FTotalAmount).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
        }
        else
        {
          string currencySymbol = salesReturn.CurrencySymbol;
          string totalAmount = salesReturn.FTotalAmount;
          printString.Append(string.Format("{0} {1}", currencySymbol, totalAmount).PadLeft(printerSetting.GetReceiptSummaryAmountCols()));
        }
        if (isOPOS)
        {
          if (!printerSetting.NoFormat)
            printString.Append("\x001b|N");
        }
        else
          printString.Append("\x001b!\0");
        printString.Append("\n");
        // The footer is printed only when it is non-empty, in the same style that the header block
        // used.
        if (this.Store.ReceiptFooter != null && this.Store.ReceiptFooter.Length > 0)
        {
          if (isOPOS)
          {
            if (!printerSetting.NoFormat)
            {
              printString.Append("\x001b|N");
              printString.Append("\x001b|cA");
            }
          }
          else
            printString.Append("\x001ba1");
          printString.Append("\n");
          printString.Append(this.Store.ReceiptFooter);
        }
        // Three line feeds push the printed text past the tear or cut position.
        printString.Append("\n");
        printString.Append("\n");
        printString.Append("\n");
        // Only OPOS output ends with the paper-cut sequence. Raw output relies on the printer or
        // caller to cut.
        if (isOPOS)
          printString.Append("\x001b|fP");
        return printString.ToString();
      }
      catch (PosControlException)
      {
        // Device errors and all other failures are handled the same way: the caller gets an empty
        // string.
        return "";
      }
      catch (Exception)
      {
        return "";
      }
    }

        /// <summary>
        /// Returns true as soon as any order item matches a listed group. For a combo item, only
        /// its components' groups count, never the combo's own group, and a combo with no
        /// components never matches. With no group list the result is true even for an order with
        /// no items.
        /// </summary>
        public bool CanPrintReceiptGroup(PrinterSetting printerSetting, SalesOrder salesOrder)
        {
          if (printerSetting.ValidProductGroupIds != null && printerSetting.ValidProductGroupIds.Length > 0)
          {
            // Each comma-separated entry is parsed with Convert.ToInt64 inside the loops. A
            // non-numeric or empty entry, as in "3,,5", throws a FormatException, and this method
            // does not catch it.
            string[] groupIds = printerSetting.ValidProductGroupIds.Split(new char[1]
            {
              ','
            });
            if (groupIds != null)
            {
              foreach (SalesOrderItem orderItem in salesOrder.OrderItems)
              {
                if (orderItem.ProductComboId > 0L)
                {
                  if (orderItem.OrderItemProducts != null && orderItem.OrderItemProducts.Count > 0)
                  {
                    foreach (SalesOrderItemProduct orderItemProduct in orderItem.OrderItemProducts)
                    {
                      foreach (string groupId in groupIds)
                      {
                        if (Convert.ToInt64(groupId) == orderItemProduct.ProductGroupId)
                          return true;
                      }
                    }
                  }
                }
                else
                {
                  foreach (string groupId in groupIds)
                  {
                    if (Convert.ToInt64(groupId) == orderItem.ProductGroupId)
                      return true;
                  }
                }
              }
            }
          }
          else
            return true;
          return false;
        }

        /// <summary>
        /// Same matching as CanPrintReceiptGroup, but over AdditionalOrderItems. Without a group
        /// list it returns true only when there is at least one additional item, so an empty list
        /// does not print an empty slip.
        /// </summary>
        public bool CanPrintAdditionalReceiptGroup(PrinterSetting printerSetting, SalesOrder salesOrder)
        {
          if (printerSetting.ValidProductGroupIds != null && printerSetting.ValidProductGroupIds.Length > 0)
          {
            string[] groupIds = printerSetting.ValidProductGroupIds.Split(new char[1]
            {
              ','
            });
            if (groupIds != null)
            {
              foreach (SalesOrderItem additionalOrderItem in salesOrder.AdditionalOrderItems)
              {
                if (additionalOrderItem.ProductComboId > 0L)
                {
                  if (additionalOrderItem.OrderItemProducts != null && additionalOrderItem.OrderItemProducts.Count > 0)
                  {
                    foreach (SalesOrderItemProduct orderItemProduct in additionalOrderItem.OrderItemProducts)
                    {
                      foreach (string groupId in groupIds)
                      {
                        if (Convert.ToInt64(groupId) == orderItemProduct.ProductGroupId)
                          return true;
                      }
                    }
                  }
                }
                else
                {
                  foreach (string groupId in groupIds)
                  {
                    if (Convert.ToInt64(groupId) == additionalOrderItem.ProductGroupId)
                      return true;
                  }
                }
              }
            }
          }
          else if (salesOrder.AdditionalOrderItems.Count > 0)
            return true;
          return false;
        }

        /// <summary>
        /// Same matching over CancelledOrderItems. Without a group list it returns true only when
        /// at least one item was cancelled.
        /// </summary>
        public bool CanPrintCancelledReceiptGroup(PrinterSetting printerSetting, SalesOrder salesOrder)
        {
          if (printerSetting.ValidProductGroupIds != null && printerSetting.ValidProductGroupIds.Length > 0)
          {
            string[] groupIds = printerSetting.ValidProductGroupIds.Split(new char[1]
            {
              ','
            });
            if (groupIds != null)
            {
              foreach (SalesOrderItem cancelledOrderItem in salesOrder.CancelledOrderItems)
              {
                if (cancelledOrderItem.ProductComboId > 0L)
                {
                  if (cancelledOrderItem.OrderItemProducts != null && cancelledOrderItem.OrderItemProducts.Count > 0)
                  {
                    foreach (SalesOrderItemProduct orderItemProduct in cancelledOrderItem.OrderItemProducts)
                    {
                      foreach (string groupId in groupIds)
                      {
                        if (Convert.ToInt64(groupId) == orderItemProduct.ProductGroupId)
                          return true;
                      }
                    }
                  }
                }
                else
                {
                  foreach (string groupId in groupIds)
                  {
                    if (Convert.ToInt64(groupId) == cancelledOrderItem.ProductGroupId)
                      return true;
                  }
                }
              }
            }
          }
          else if (salesOrder.CancelledOrderItems.Count > 0)
            return true;
          return false;
        }

        /// <summary>
        /// Appends the kitchen-slip text for one order item to printString, printing only what the
        /// printer's group filter allows. A combo prints a header line and then its matching
        /// components, each with the add-ons whose ProductId matches that component. A plain item
        /// prints one line and then its add-ons. Both end with an optional notes block.
        /// </summary>
        private static void PopulateOrderItemReceiptGroupTextData(
          PrinterSetting printerSetting,
          SalesOrderItem orderItem,
          StringBuilder printString)
        {
          if (orderItem.ProductComboId > 0L)
          {
            // Set once the combo header has been written. It also guards the component listing and
            // the trailing notes, so a combo with no matching component adds nothing at all.
            bool comboHeaderPrinted = false;
            if (orderItem.OrderItemProducts != null && orderItem.OrderItemProducts.Count > 0)
            {
              foreach (SalesOrderItemProduct orderItemProduct in orderItem.OrderItemProducts)
              {
                // The group list is split again for every component. The rule is the same as in
                // the CanPrint methods: an empty list admits everything.
                if (printerSetting.ValidProductGroupIds != null && printerSetting.ValidProductGroupIds.Length > 0)
                {
                  string[] groupIds = printerSetting.ValidProductGroupIds.Split(new char[1]
                  {
                    ','
                  });
                  if (groupIds != null)
                  {
                    foreach (string groupId in groupIds)
                    {
                      if (Convert.ToInt64(groupId) == orderItemProduct.ProductGroupId)
                      {
                        // The combo's own name line is written once, before its first matching
                        // component. comboHeaderPrinted keeps later matches from repeating it.
                        if (!comboHeaderPrinted)
                        {
                          printString.Append("\n");
                          if (orderItem.ItemVariantName != null && orderItem.ItemVariantName.Length > 0)
                          {
                            printString.Append(string.Format("{0} ({1})", orderItem.ItemName, orderItem.ItemVariantName));
                          }
                          else
                          {
                            printString.Append(string.Format("{0}", orderItem.ItemName));
                          }
                        }
                        comboHeaderPrinted = true;
                        break;
                      }
                    }
                  }
                }
                else
                {
                  // Without a group filter, the first component prints the header and every
                  // component is then listed.
                  if (!comboHeaderPrinted)
                  {
                    printString.Append("\n");
                    if (orderItem.ItemVariantName != null && orderItem.ItemVariantName.Length > 0)
                    {
                      printString.Append(string.Format("{0} ({1})", orderItem.ItemName, orderItem.ItemVariantName));
                    }
                    else
                    {
                      printString.Append(string.Format("{0}", orderItem.ItemName));
                    }
                  }
                  comboHeaderPrinted = true;
                }
                // comboHeaderPrinted stays true after the first match, so this re-checks the group
                // for each component. Only components in a valid group are listed under the combo.
                if (comboHeaderPrinted)
                {
                  bool componentInGroup = false;
                  if (printerSetting.ValidProductGroupIds != null && printerSetting.ValidProductGroupIds.Length > 0)
                  {
                    string[] groupIds = printerSetting.ValidProductGroupIds.Split(new char[1]
                    {
                      ','
                    });
                    if (groupIds != null)
                    {
                      foreach (string groupId in groupIds)
                      {
                        if (Convert.ToInt64(groupId) == orderItemProduct.ProductGroupId)
                        {
                          componentInGroup = true;
                          break;
                        }
                      }
                    }
                  }
                  else
                    componentInGroup = true;
                  if (componentInGroup)
                  {
                    printString.Append("\n");
                    // A component without its own Unit falls back to the combo item's PUnit. The
                    // unit is appended directly after the name or variant, with no separator.
                    string unit = orderItemProduct.Unit ?? orderItem.PUnit;
                    if (orderItemProduct.ItemVariantName != null && orderItemProduct.ItemVariantName.Length > 0)
                    {
                      // The component quantity is multiplied by the combo quantity. Example: 2
                      // components per combo times 3 combos prints "6x".
                      string componentLine = string.Format("   {0}x {1} ({2}){3}", NumberFormat.ToString(orderItemProduct.Qty * orderItem.Qty), orderItemProduct.ItemName, orderItemProduct.ItemVariantName, unit);
                      printString.Append(componentLine);
                    }
                    else
                    {
                      string componentLine = string.Format("   {0}x {1}{2}", NumberFormat.ToString(orderItemProduct.Qty * orderItem.Qty), orderItemProduct.ItemName, unit);
                      printString.Append(componentLine);
                    }
                    if (orderItem.OrderItemAddons != null && orderItem.OrderItemAddons.Count > 0)
                    {
                      foreach (SalesOrderItemAddOn orderItemAddon in orderItem.OrderItemAddons)
                      {
                        if (orderItemAddon.ProductId == orderItemProduct.ProductId)
                        {
                          // With AXQ in the printer name, the add-on quantity is multiplied by the
                          // item quantity cast to int, which drops any fraction. Example: add-on
                          // qty 1 and item qty 2.5 prints 2. Without AXQ the add-on's own quantity
                          // is printed.
                          string addonQty = NumberFormat.ToString3(printerSetting.Name.Contains("AXQ") ? orderItemAddon.Qty * (Decimal) (int) orderItem.Qty : orderItemAddon.Qty);
                          printString.Append(string.Format("   +{1} {0}", orderItemAddon.Name, addonQty));
                        }
                      }
                    }
                  }
                }
              }
              // The notes block, or a single newline, is written once per combo, after all
              // components.
              if (comboHeaderPrinted)
              {
                if (orderItem.FNote != null && orderItem.FNote.Length > 0)
                {
                  printString.Append("\n");
                  printString.Append(MelbeZa.Properties.Resources.notes);
                  printString.Append("\n");
                  string fnote;
                  // When the item's voucher code is exactly "BX", the voucher name is printed in
                  // place of the note text.
                  if (!string.IsNullOrEmpty(orderItem.ExtraDeserialize.DiscountVoucherCode) && orderItem.ExtraDeserialize.DiscountVoucherCode == "BX")
                    fnote = orderItem.ExtraDeserialize.DiscountVoucherName;
                  else
                    fnote = orderItem.FNote;
                  printString.Append(fnote);
                  printString.Append("\n");
                  // Only printers tagged [WL] get a 20-dash separator after a note. Without the
                  // tag the method returns here, and that exit is also where it ends in that case.
                  if (!printerSetting.Name.Contains("[WL]"))
                    return;
                  for (int index = 0; index < 20; ++index)
                    printString.Append("-");
                  printString.Append("\n");
                }
                else
                  printString.Append("\n");
              }
            }
          }
          else
          {
            // A plain item is printed only when its own ProductGroupId is listed, or when there is
            // no filter.
            bool itemInGroup = false;
            if (printerSetting.ValidProductGroupIds != null && printerSetting.ValidProductGroupIds.Length > 0)
            {
              string[] groupIds = printerSetting.ValidProductGroupIds.Split(new char[1]
              {
                ','
              });
              if (groupIds != null)
              {
                foreach (string groupId in groupIds)
                {
                  if (Convert.ToInt64(groupId) == orderItem.ProductGroupId)
                  {
                    itemInGroup = true;
                    break;
                  }
                }
              }
            }
            else
              itemInGroup = true;
            if (itemInGroup)
            {
              printString.Append("\n");
              string uom = null;
              // The UOM lookup follows the same rule as on the refund receipt: the [UOM] tag and a
              // ProductId greater than 1 are both required. A null or malformed Extra string makes
              // the deserializer throw.
              if (printerSetting.Name.Contains("[UOM]") && orderItem.ProductId > 1L)
              {
                Product productById = DataAccess.Instance.GetProductById(orderItem.ProductId);
                if (productById != null)
                  uom = JsonConvert.DeserializeObject<ProductExtra>(productById.Extra).Uom;
              }
              // When a unit is found, it goes right after the quantity, as quantity, unit, then
              // "x" and the name, and PUnit is not printed. Otherwise PUnit is appended after the
              // name or variant.
              if (uom != null && uom.Length > 0)
              {
                string itemLine;
                if (orderItem.ItemVariantName != null && orderItem.ItemVariantName.Length > 0)
                  itemLine = string.Format("{0}{1}x {2} ({3})", NumberFormat.ToString(orderItem.Qty), uom, orderItem.ItemName, orderItem.ItemVariantName);
                else
                  itemLine = string.Format("{0}{1}x {2}", NumberFormat.ToString(orderItem.Qty), uom, orderItem.ItemName);
                printString.Append(itemLine);
              }
              else if (orderItem.ItemVariantName != null && orderItem.ItemVariantName.Length > 0)
              {
                string itemLine = string.Format("{0}x {1} ({2}){3}", NumberFormat.ToString(orderItem.Qty), orderItem.ItemName, orderItem.ItemVariantName, orderItem.PUnit);
                printString.Append(itemLine);
              }
              else
              {
                string itemLine = string.Format("{0}x {1}{2}", NumberFormat.ToString(orderItem.Qty), orderItem.ItemName, orderItem.PUnit);
                printString.Append(itemLine);
              }
              if (orderItem.OrderItemAddons != null && orderItem.OrderItemAddons.Count > 0)
              {
                foreach (SalesOrderItemAddOn orderItemAddon in orderItem.OrderItemAddons)
                {
                  // Plain-item add-ons each start on their own line, indented under the item.
                  // Their quantity follows the same AXQ rule as combo add-ons.
                  string addonQty = NumberFormat.ToString3(printerSetting.Name.Contains("AXQ") ? orderItemAddon.Qty * (Decimal) (int) orderItem.Qty : orderItemAddon.Qty);
                  printString.Append("\n");
                  printString.Append(string.Format("   +{1} {0}", orderItemAddon.Name, addonQty));
                }
              }
              if (orderItem.FNote != null && orderItem.FNote.Length > 0)
              {
                printString.Append("\n");
                printString.Append(MelbeZa.Properties.Resources.notes);
                printString.Append("\n");
                string fnote;
                if (!string.IsNullOrEmpty(orderItem.ExtraDeserialize.DiscountVoucherCode) && orderItem.ExtraDeserialize.DiscountVoucherCode == "BX")
                  fnote = orderItem.ExtraDeserialize.DiscountVoucherName;
                else
                  fnote = orderItem.FNote;
                printString.Append(fnote);
                printString.Append("\n");
                if (!printerSetting.Name.Contains("[WL]"))
                  return;
                for (int index = 0; index < 20; ++index)
                  printString.Append("-");
                printString.Append("\n");
              }
              else
                printString.Append("\n");
            }
          }
        }

        /// <summary>
        /// Draws one line in black at the left margin of the page and advances the caller's height
        /// through ref. A positive HasChineseChar result is used as a split index: the text before
        /// it is drawn on one row and the rest on the next, fHeight lower. The caller must still
        /// add fHeight after the last row.
        /// </summary>
        private static void PrintDrawingLine(
          string line,
          Font fBold,
          ref int height,
          int fHeight,
          PrintPageEventArgs e)
        {
          int chineseChar = Utility.HasChineseChar(line);
          // Five pixels of spacing are added before every line, including the first on a page.
          height = height + 5;
          if (chineseChar > 0)
          {
            e.Graphics.DrawString(line.Substring(0, chineseChar), fBold, Brushes.Black, 0.0f, (float) height);
            height = height + fHeight;
            e.Graphics.DrawString(line.Substring(chineseChar), fBold, Brushes.Black, 0.0f, (float) height);
          }
          else
            e.Graphics.DrawString(line, fBold, Brushes.Black, 0.0f, (float) height);
        }
    }
}
