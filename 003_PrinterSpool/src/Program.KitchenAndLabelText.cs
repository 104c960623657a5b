/*
 * Builds the text streams sent to kitchen and label printers from a SalesOrder: one label for each
 * unit of each qualifying item, a grouped kitchen ticket split into a main section and a take-away
 * section, and a short test page. Each builder appends to a StringBuilder and returns one string.
 * The isOPOS flag chooses between OPOS-style escape sequences and raw escape bytes, and isNoFormat
 * drops only the OPOS ones. Layout widths come from the order's NumberCols and its header and
 * summary column helpers, and tags inside PrinterName switch optional blocks on. GetQueueNo and
 * GetQueueNoMasking derive the short queue number printed in ticket headings. The label and test
 * builders turn every exception into an empty string, while the ticket builder passes exceptions
 * on to its caller.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Newtonsoft.Json;

using log4net;
using log4net.Config;
using log4net.Appender;
using Microsoft.PointOfService;

using System.Runtime.Serialization.Json;
using PrinterLibrary;

namespace PrinterSpool
{
    partial class Program
    {
        /// <summary>
        /// Returns the label text for every qualifying active item, repeating an item's label once
        /// per unit so that each unit can be tagged n of total. It returns an empty string when the
        /// order or its OrderItems is null, and also when any exception is thrown while building,
        /// so the caller gets the same empty string in both cases.
        /// </summary>
        private static string PrintLabelData(SalesOrder salesOrder, bool isOPOS)
        {
            try
            {
                if (salesOrder == null)
                {
                    return "";
                }

                if (salesOrder.OrderItems == null)
                {
                    return "";
                }

                StringBuilder data = new StringBuilder();

                // Sum of the quantities of qualifying items. It has to be known before any label
                // is written, because every label shows its position out of this total.
                decimal totalQty = 0;

                foreach (var orderItem in salesOrder.ActiveOrderItems)
                {
                    // An item qualifies when it belongs to a combo (ProductComboId above zero),
                    // when no group filter is set, or when its ProductGroupId appears in the
                    // comma-separated ValidProductGroupIds. Example: with "3,7", an item in group
                    // 7 qualifies and an item in group 5 does not. The printing loop below repeats
                    // this test, and both copies must stay identical or the n/total numbering will
                    // not add up.
                    bool isValid = false;
                    if (orderItem.ProductComboId > 0)
                    {
                        isValid = true;
                    }
                    else if (salesOrder.ValidProductGroupIds != null && salesOrder.ValidProductGroupIds.Length > 0)
                    {
                        // Each entry goes through Convert.ToInt64, so a non-numeric entry throws
                        // and the outer catch turns the whole result into an empty string.
                        var productGroupIds = salesOrder.ValidProductGroupIds.Split(',');

                        if (productGroupIds != null)
                        {
                            foreach (var productGroupId in productGroupIds)
                            {
                                if (Convert.ToInt64(productGroupId) == orderItem.ProductGroupId)
                                {
                                    isValid = true;
                                    // Stops at the first matching group, so repeated ids in the
                                    // list do not change the outcome.
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        isValid = true;
                    }

                    if (isValid)
                    {
                        // Quantities are decimal, so a fractional quantity adds its exact value
                        // here.
                        totalQty += orderItem.Qty;
                    }
                }

                // Raw printer setup is written once before the first label. In OPOS mode no setup
                // is sent for labels, and this method has no isNoFormat switch.
                if (!isOPOS)
                {
                    data.Append(((char)27).ToString() + "!" + (char)0);
                    data.Append(((char)13).ToString());
                    data.Append(((char)27).ToString() + "c6" + (char)1);
                    data.Append(((char)27).ToString() + "R3" + (char)13 + (char)10);
                    data.Append(((char)27).ToString() + "a0");
                }

                // One-based position of the current label. It advances once per printed unit
                // across all items, not per item.
                long counter = 1;

                // Second pass with the same qualification rule, this time writing the labels.
                foreach (var orderItem in salesOrder.ActiveOrderItems)
                {
                    bool isValid = false;
                    if (orderItem.ProductComboId > 0)
                    {
                        isValid = true;
                    }
                    else if (salesOrder.ValidProductGroupIds != null && salesOrder.ValidProductGroupIds.Length > 0)
                    {
                        var productGroupIds = salesOrder.ValidProductGroupIds.Split(',');

                        if (productGroupIds != null)
                        {
                            foreach (var productGroupId in productGroupIds)
                            {
                                if (Convert.ToInt64(productGroupId) == orderItem.ProductGroupId)
                                {
                                    isValid = true;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        isValid = true;
                    }

                    if (isValid)
                    {
                        // Prints one label per pass while i is below Qty. Example: items with Qty
                        // 2 and 1 give totalQty 3, and the labels read 1/3, 2/3, 3/3. A Qty of 1.5
                        // runs the loop twice (i = 0 and 1), while only 1.5 was added to the
                        // total.
                        for (int i = 0; i < orderItem.Qty; i++)
                        {
                            // First row: the queue number padded to the left header width, then
                            // the position over the total (formatted by NumberFormat.ToString3)
                            // padded to the right header width, so both fit on one line.
                            data.Append(String.Format("No: {0}", salesOrder.QueueNo).PadRight(salesOrder.GetReceiptHeaderLeftCols()));
                            data.Append(String.Format("{0}/{1}", counter, NumberFormat.ToString3(totalQty)).PadLeft(salesOrder.GetReceiptHeaderRightCols()));
                            data.Append("\n");

                            // The customer line appears only when a name is present.
                            if (salesOrder.CustomerName != null && salesOrder.CustomerName.Length > 0)
                            {
                                data.Append(String.Format("Pelanggan : {0}", salesOrder.CustomerName));
                                data.Append("\n");
                            }

                            // Item name with its variant in brackets when there is one, for
                            // example "Latte (Large)" from name Latte and variant Large.
                            String itemName = orderItem.ItemName;
                            if (orderItem.ItemVariantName != null && orderItem.ItemVariantName.Length > 0)
                            {
                                itemName = String.Format("{0} ({1})", orderItem.ItemName, orderItem.ItemVariantName);
                            }
                            data.Append(itemName);
                            data.Append("\n");

                            // Each component product goes on its own line as quantity, x, name and
                            // an optional bracketed variant, e.g. "2x Rice (Small)".
                            foreach (var orderItemProduct in orderItem.OrderItemProducts)
                            {
                                if (orderItemProduct.ItemVariantName != null && orderItemProduct.ItemVariantName.Length > 0)
                                {
                                    data.Append(String.Format("{0}x {1} ({2})", NumberFormat.ToString3(orderItemProduct.Qty), orderItemProduct.ItemName, orderItemProduct.ItemVariantName));
                                }
                                else
                                {
                                    data.Append(String.Format("{0}x {1}", NumberFormat.ToString3(orderItemProduct.Qty), orderItemProduct.ItemName));
                                }
                                data.Append("\n");
                            }

                            // Add-ons are marked with an asterisk followed by their quantity and
                            // name, one per line.
                            if (orderItem.OrderItemAddons != null && orderItem.OrderItemAddons.Count > 0)
                            {
                                foreach (var orderItemAddon in orderItem.OrderItemAddons)
                                {
                                    data.Append(String.Format("* {0} {1}", orderItemAddon.Qty, orderItemAddon.Name));
                                    data.Append("\n");
                                }
                            }

                            // The item note, when present, is printed in brackets on its own line.
                            if (orderItem.FNote != null && orderItem.FNote.Length > 0)
                            {
                                data.Append(String.Format("({0})", orderItem.FNote));
                                data.Append("\n");
                            }
                            // A blank line separates the item details from the generation time,
                            // which is read from the local clock and not from the order.
                            data.Append("\n");
                            data.Append(DateTime.Now.ToString("dd MMM yyyy HH:mm"));

                            // A PrinterName containing 1NL adds a line holding a single dash after
                            // the timestamp.
                            if (salesOrder.PrinterName.Contains("1NL"))
                            {
                                data.Append("\n-");
                                data.Append("\n");
                            }

                            // Each label is closed on its own. The raw path feeds several lines
                            // and writes an escape sequence with CR LF; the OPOS path writes the
                            // |fP sequence. Every unit therefore produces a separately closed
                            // label.
                            if (!isOPOS)
                            {
                                data.Append("\n");
                                data.Append("\n\n\n");  //3
                                data.Append(((char)27).ToString() + "i");
                                data.Append(((char)13).ToString() + (char)10);
                            }
                            else
                            {
                                data.Append(((char)27).ToString() + "|fP");
                            }
                            // Incremented only after a label is fully written, so the next label
                            // shows the next position.
                            counter++;
                        }
                    }
                }

                return data.ToString();
            }
            catch (PosControlException)
            {
                // Any failure, device-related or not, throws away the partial text, and the caller
                // receives an empty string.
                return "";
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Builds the grouped kitchen ticket. isAdditional, isCancelled and isReprint choose the
        /// title in that order of priority, and the first two also decide which items are printed.
        /// isPrintKitchenNormalFont skips the title's font sequence for item lines. Unlike the
        /// label and test builders, this method rethrows exceptions to the caller instead of
        /// returning an empty string.
        /// </summary>
        private static string PrintReceiptGroupData(SalesOrder salesOrder, bool isAdditional, bool isCancelled, bool isReprint, bool isOPOS, bool isNoFormat, bool isPrintKitchenNormalFont)
        {
            try
            {
                StringBuilder data = new StringBuilder();

                // Opening format block. In OPOS mode it is written only when isNoFormat is false;
                // the raw block is always written. The same pairing recurs before each section
                // below.
                if (isOPOS)
                {
                    if (!isNoFormat)
                    {
                        data.Append(((char)27).ToString() + "|N");
                        data.Append(((char)27).ToString() + "|cA");
                    }
                }
                else
                {
                    // Raw setup block, written whatever isNoFormat says, because isNoFormat
                    // affects only the OPOS sequences.
                    data.Append(((char)27).ToString() + "!" + (char)0);
                    data.Append(((char)13).ToString());
                    data.Append(((char)27).ToString() + "c6" + (char)1);
                    data.Append(((char)27).ToString() + "R3" + (char)13 + (char)10);
                    data.Append(((char)27).ToString() + "a1");
                }

                // Switches to the title style before the printer-name line and the title. The
                // reset block after the title returns to the body style.
                if (isOPOS)
                {
                    if (!isNoFormat)
                    {
                        data.Append(((char)27).ToString() + "|2C");
                    }
                }
                else
                {
                    data.Append(((char)27).ToString() + "!" + (char)36);
                }

                // A PrinterName tagged [PN] prints its own name, with the tag removed, as the
                // first heading line.
                if (salesOrder.PrinterName.Contains("[PN]"))
                {
                    data.Append(salesOrder.PrinterName.Replace("[PN]",""));
                    data.Append("\n");
                }

                // Title priority: additional beats cancelled, which beats reprint, so when several
                // flags are passed only the first one set is printed. A reprint shows the
                // new-order title followed by (R).
                if (isAdditional)
                {
                    data.Append(Properties.Resources.additionals);
                }
                else if (isCancelled)
                {
                    data.Append(Properties.Resources.cancelled);
                }
                else if (isReprint)
                {
                    data.Append(String.Format("{0} (R)", Properties.Resources.new_order));
                }
                else
                {
                    data.Append(Properties.Resources.new_order);
                }

                // Resets the style after the title, using the same sequences as the opening block.
                if (isOPOS)
                {
                    if (!isNoFormat)
                    {
                        data.Append(((char)27).ToString() + "|N");
                        data.Append(((char)27).ToString() + "|cA");
                    }
                }
                else
                {
                    data.Append(((char)27).ToString() + "!" + (char)0);
                    data.Append(((char)13).ToString());
                    data.Append(((char)27).ToString() + "c6" + (char)1);
                    data.Append(((char)27).ToString() + "R3" + (char)13 + (char)10);
                    data.Append(((char)27).ToString() + "a1");
                }

                // Store name between blank lines, under the alignment set by the reset block just
                // above.
                data.Append("\n\n");
                data.Append(salesOrder.StoreName);
                data.Append("\n\n");

                // Changes alignment for the two-column header that follows.
                if (isOPOS)
                {
                    if (!isNoFormat)
                    {
                        data.Append(((char)27).ToString() + "|N");
                    }
                }
                else
                {
                    data.Append(((char)27).ToString() + "a0");
                }
                // Two-column header: labels on one row and values on the next, each padded to
                // GetReceiptHeaderLeftCols and GetReceiptHeaderRightCols so the right column lines
                // up. PadRight and PadLeft never shorten a string, so a value longer than its
                // width is printed in full and pushes the right column over.
                data.Append(Properties.Resources.order_time.PadRight(salesOrder.GetReceiptHeaderLeftCols()));
                data.Append(Properties.Resources.served_by.PadLeft(salesOrder.GetReceiptHeaderRightCols()));
                data.Append("\n");

                // The time shown depends on getOrderTime, which receives the additional and
                // cancelled flags, and is formatted as month, day, year and 24-hour time.
                data.Append(salesOrder.getOrderTime(isAdditional, isCancelled).ToString("MMM dd, yyyy HH:mm").PadRight(salesOrder.GetReceiptHeaderLeftCols()));
                data.Append(salesOrder.ServeByName.PadLeft(salesOrder.GetReceiptHeaderRightCols()));
                data.Append("\n\n");

                // The customer line and its blank line appear only when a name is set.
                if (salesOrder.CustomerName != null && salesOrder.CustomerName.Length > 0)
                {
                    data.Append(String.Format("{0} : {1}", Properties.Resources.customer, salesOrder.CustomerName));
                    data.Append("\n\n");
                }
                // The order's Extra JSON is read here only for CustomQueue. A null or empty Extra
                // gives a default object; malformed JSON throws and, through the rethrowing catch,
                // reaches the caller.
                SalesOrderExtra salesOrderExtra = salesOrder.Extra != null && salesOrder.Extra.Length > 0 ? JsonConvert.DeserializeObject<SalesOrderExtra>(salesOrder.Extra) : new SalesOrderExtra();

                // Left cell of the order line. It is CustomQueue when PrinterName contains CO,
                // which is a plain substring test, so any name containing those two capitals
                // qualifies. Otherwise it is #OrderNo unless HideOrderNo is set, and otherwise
                // blank padding, so the guest count still lands in the right column.
                if (salesOrder.PrinterName.Contains("CO") && salesOrderExtra.CustomQueue != null && salesOrderExtra.CustomQueue.Length > 0)
                {
                    // The custom queue starts on a new line, unlike the order-number case.
                    data.Append("\n");
                    data.Append(salesOrderExtra.CustomQueue.PadRight(salesOrder.GetReceiptHeaderLeftCols()));
                }
                else if (salesOrder.OrderNo != null && salesOrder.OrderNo.Length > 0 && !salesOrder.HideOrderNo)
                {
                    data.Append(String.Format("#{0}", salesOrder.OrderNo).PadRight(salesOrder.GetReceiptHeaderLeftCols()));
                }
                else
                {
                    data.Append("".PadRight(salesOrder.GetReceiptHeaderLeftCols()));
                }
                
                // Right cell: the total guest count followed by the guest label, right-aligned
                // within the right header width.
                data.Append((String.Format("{0} {1}", salesOrder.TotalGuest, Properties.Resources.guest)).PadLeft(salesOrder.GetReceiptHeaderRightCols()));
                data.Append("\n");

                // Dashed rule NumberCols characters wide. A NumberCols of zero or less writes no
                // dashes but still ends the line.
                for (int i = 0; i < salesOrder.NumberCols; i++)
                {
                    data.Append("-");
                }
                data.Append("\n");

                // Console trace for the order. The item selection below logs its counts the same
                // way.
                Console.WriteLine(String.Format("Salesorder Id : {0}, Order No : {1}", salesOrder.Id, salesOrder.OrderNo));

                // When OrderItems is null the whole item block, both sections included, is
                // skipped, leaving only the header, notes and footer.
                if (salesOrder.OrderItems != null)
                {
                    // Unless normal font is requested, item lines use the same font sequence as
                    // the title.
                    if (!isPrintKitchenNormalFont) {
                        if (isOPOS)
                        {
                            if (!isNoFormat)
                            {
                                data.Append(((char)27).ToString() + "|2C");
                            }
                        }
                        else
                        {
                            data.Append(((char)27).ToString() + "!" + (char)36);
                        }
                    }

                    // actualOrderItems feeds the main section and actualOrderItemsTakeAway feeds
                    // the take-away section. The branches below fill them according to the mode
                    // and to Remark.
                    var actualOrderItems = new List<SalesOrderItem>();
                    var actualOrderItemsTakeAway = new List<SalesOrderItem>();

                    // Additional mode: free-item entries flagged 1 in their own Extra are
                    // collected first, then the order's additional lists are added according to
                    // Remark.
                    if (isAdditional)
                    {
                        foreach (var orderItem in salesOrder.OrderItems)
                        {
                            // An item with no Extra is treated as having no FreeItemBx flag.
                            SalesOrderItemExtra salesOrderItemExtra = orderItem.Extra != null && orderItem.Extra.Length > 0 ? JsonConvert.DeserializeObject<SalesOrderItemExtra>(orderItem.Extra) : null;
                            if (salesOrderItemExtra != null && salesOrderItemExtra.FreeItemBx != null && salesOrderItemExtra.FreeItemBx.Flag == 1)
                            {
                                // Overwrites Qty with PrintQty on the order item object itself, so
                                // the printed quantity comes from the free-item data and the
                                // changed value stays on that item after this method returns.
                                orderItem.Qty = salesOrderItemExtra.FreeItemBx.PrintQty; ;
                                // Free items go into the main list whatever Remark says.
                                actualOrderItems.Add(orderItem);
                            }
                        }

                        Console.WriteLine(String.Format("Additional - Created At : {0}, Posted At : {1}",
                            salesOrder.CreatedAt.ToString("dd-MMM-yyyy HH:mm:ss"), salesOrder.PostedAt.ToString("dd-MMM-yyyy HH:mm:ss")));
                        // DINE-IN splits additional items into dine-in and take-away lists.
                        // TAKE-AWAY sends all of them to the take-away section. Any other Remark,
                        // including null, sends all of them to the main section. Remark is
                        // compared exactly here, unlike the Contains tests used for headings.
                        if (salesOrder.Remark != null && salesOrder.Remark == "DINE-IN")
                        {
                            foreach (var actualOrderItem in salesOrder.AdditionalOrderItemsDineIn)
                            {
                                actualOrderItems.Add(actualOrderItem);
                            }
                            // The logged count includes any free items added above.
                            if (actualOrderItems.Count > 0)
                            {
                                Console.WriteLine(String.Format("Additional - Count Dine In Item {0}", actualOrderItems.Count));
                            }

                            foreach (var actualOrderItem in salesOrder.AdditionalOrderItemsTakeAway)
                            {
                                actualOrderItemsTakeAway.Add(actualOrderItem);
                            }
                            if (actualOrderItemsTakeAway.Count > 0)
                            {
                                Console.WriteLine(String.Format("Additional - Count Take Away Item {0}", actualOrderItemsTakeAway.Count));
                            }
                        }
                        else if (salesOrder.Remark != null && salesOrder.Remark == "TAKE-AWAY")
                        {
                            foreach (var actualOrderItem in salesOrder.AdditionalOrderItems)
                            {
                                actualOrderItemsTakeAway.Add(actualOrderItem);
                            }
                            if (actualOrderItemsTakeAway.Count > 0)
                            {
                                Console.WriteLine(String.Format("Additional - Count Take Away Item {0}", actualOrderItemsTakeAway.Count));
                            }
                        }
                        else
                        {
                            foreach (var actualOrderItem in salesOrder.AdditionalOrderItems)
                            {
                                actualOrderItems.Add(actualOrderItem);
                            }
                            if (actualOrderItems.Count > 0)
                            {
                                Console.WriteLine(String.Format("Additional - Count Order Item {0}", actualOrderItems.Count));
                            }
                        }
                   } else if (isCancelled)
                   {
                        // Cancelled mode mirrors the additional one, using flag 2. For a TAKE-AWAY
                        // order a flagged item is added to both lists, so it is rendered in both
                        // sections.
                        foreach (var orderItem in salesOrder.OrderItems)
                        {
                            SalesOrderItemExtra salesOrderItemExtra = orderItem.Extra != null && orderItem.Extra.Length > 0 ? JsonConvert.DeserializeObject<SalesOrderItemExtra>(orderItem.Extra) : null;
                            if (salesOrderItemExtra != null && salesOrderItemExtra.FreeItemBx != null && salesOrderItemExtra.FreeItemBx.Flag == 2)
                            {
                                // Same in-place Qty overwrite as in additional mode.
                                orderItem.Qty = salesOrderItemExtra.FreeItemBx.PrintQty;
                                actualOrderItems.Add(orderItem);
                                if(salesOrder.Remark != null && salesOrder.Remark == "TAKE-AWAY")
                                {
                                    actualOrderItemsTakeAway.Add(orderItem);
                                }
                            }
                        }

                        Console.WriteLine(String.Format("Cancelled - Created At : {0}, Posted At : {1}",
                            salesOrder.CreatedAt.ToString("dd-MMM-yyyy HH:mm:ss"), salesOrder.PostedAt.ToString("dd-MMM-yyyy HH:mm:ss")));
                        if (salesOrder.Remark != null && salesOrder.Remark == "DINE-IN")
                        {
                            foreach (var actualOrderItem in salesOrder.CancelledOrderItemsDineIn)
                            {
                                actualOrderItems.Add(actualOrderItem);
                            }
                            if (actualOrderItems.Count > 0)
                            {
                                Console.WriteLine(String.Format("Cancelled - Count Dine In Item {0}", actualOrderItems.Count));
                            }

                            foreach (var actualOrderItem in salesOrder.CancelledOrderItemsTakeAway)
                            {
                                actualOrderItemsTakeAway.Add(actualOrderItem);
                            }
                            if (actualOrderItemsTakeAway.Count > 0)
                            {
                                Console.WriteLine(String.Format("Cancelled - Count Take Away Item {0}", actualOrderItemsTakeAway.Count));
                            }
                        }
                        else if (salesOrder.Remark != null && salesOrder.Remark == "TAKE-AWAY")
                        {
                            foreach (var actualOrderItem in salesOrder.CancelledOrderItems)
                            {
                                actualOrderItemsTakeAway.Add(actualOrderItem);
                            }
                            if (actualOrderItemsTakeAway.Count > 0)
                            {
                                Console.WriteLine(String.Format("Cancelled - Count Take Away Item {0}", actualOrderItemsTakeAway.Count));
                            }
                        }
                        else
                        {
                            foreach (var actualOrderItem in salesOrder.CancelledOrderItems)
                            {
                                actualOrderItems.Add(actualOrderItem);
                            }
                            if (actualOrderItems.Count > 0)
                            {
                                Console.WriteLine(String.Format("Cancelled - Count Order Item {0}", actualOrderItems.Count));
                            }
                        }
                   } else
                   {
                        Console.WriteLine(String.Format("Created At : {0}, Posted At : {1}",
                            salesOrder.CreatedAt.ToString("dd-MMM-yyyy HH:mm:ss"), salesOrder.PostedAt.ToString("dd-MMM-yyyy HH:mm:ss")));
                        // New or reprinted order: the lists come straight from the order's
                        // active-item properties, again chosen by Remark.
                        if (salesOrder.Remark != null && salesOrder.Remark == "DINE-IN")
                        {
                            // Both lists are replaced by whatever ActiveOrderItemsDineIn and
                            // ActiveOrderItemsTakeAway return.
                            actualOrderItems = salesOrder.ActiveOrderItemsDineIn;
                            actualOrderItemsTakeAway = salesOrder.ActiveOrderItemsTakeAway;
                            if (actualOrderItems.Count > 0)
                            {
                                Console.WriteLine(String.Format("Count Order Dine In Item {0}", actualOrderItems.Count));
                            }
                            if (actualOrderItemsTakeAway.Count > 0)
                            {
                                Console.WriteLine(String.Format("Count Take Away Item {0}", actualOrderItemsTakeAway.Count));
                            }
                        }
                        else if (salesOrder.Remark != null && salesOrder.Remark == "TAKE-AWAY")
                        {
                            // For a take-away order every active item goes to the take-away
                            // section, and the main list stays empty.
                            foreach (var actualOrderItem in salesOrder.ActiveOrderItems)
                            {
                                actualOrderItemsTakeAway.Add(actualOrderItem);
                            }
                            if (actualOrderItemsTakeAway.Count > 0)
                            {
                                Console.WriteLine(String.Format("Count Take Away Item {0}", actualOrderItemsTakeAway.Count));
                            }
                        }
                        else
                        {
                            // Any other Remark, including null, prints every active item in the
                            // main section.
                            actualOrderItems = salesOrder.ActiveOrderItems;
                            if (actualOrderItems.Count > 0)
                            {
                                Console.WriteLine(String.Format("Count Order Item {0}", actualOrderItems.Count));
                            }
                        }
                    }

                    // Set only by the non-course path when it produced item text. The take-away
                    // section reads it to decide whether to print a separator first; the course
                    // path never sets it.
                    bool hasNormalItem = false;
                    
                    // Main section, printed only when the main list has items.
                    if (actualOrderItems.Count > 0)
                    {

                        // The course layout is read from the order's Extra JSON as
                        // SalesOrder.SalesOrderExtra, a different type from the one used for
                        // CustomQueue above.
                        SalesOrder.SalesOrderExtra courseExtra = null;

                        if (salesOrder.Extra != null && salesOrder.Extra.Length > 0)
                        {
                            courseExtra = JsonConvert.DeserializeObject<SalesOrder.SalesOrderExtra>(salesOrder.Extra);
                        }

                        // With at least one course line the items are grouped by course; otherwise
                        // the normal per-item layout is used.
                        if (courseExtra != null && courseExtra.CourseLines != null && courseExtra.CourseLines.Count > 0)
                        {
                            // A centred heading is printed only when Remark names a known channel,
                            // or when there is a table number, or when the order uses queues.
                            if ((salesOrder.Remark != null && salesOrder.Remark.Length > 0 &&
                                (salesOrder.Remark.Contains("DINE-IN") ||
                                salesOrder.Remark.Contains("TAKE-AWAY") ||
                                salesOrder.Remark.Contains("DELIVERY") ||
                                salesOrder.Remark.Contains("GOFOOD") ||
                                salesOrder.Remark.Contains("GRABFOOD") ||
                                salesOrder.Remark.Contains("SHOPEEFOOD") ||
                                salesOrder.Remark.Contains("TRAVELOKA-EATS"))) ||
                                (salesOrder.TableNo != null && salesOrder.TableNo.Length > 0) ||
                                salesOrder.WithQueue)
                            {
                                // The heading is centred, its text is written, and alignment is
                                // then set back to left.
                                if (isOPOS)
                                {
                                    if (!isNoFormat)
                                    {
                                        data.Append(((char)27).ToString() + "|cA");
                                    }
                                }
                                else
                                {
                                    data.Append(((char)27).ToString() + "a1");
                                }
                                // Course-path heading. Examples: TableNo 12 with Remark DINE-IN
                                // gives "DINE-IN (12)". TableNo 12 with any other Remark or none,
                                // WithQueue set and QueueNo Q7 gives "Q No. Q7 (12)". This path
                                // reads QueueNo directly, while the normal path derives the number
                                // with GetQueueNo.
                                if (salesOrder.TableNo != null && salesOrder.TableNo.Length > 0)
                                {
                                    if (salesOrder.Remark != null && salesOrder.Remark.Length > 0)
                                    {
                                        if (salesOrder.Remark.Contains("DINE-IN") ||
                                                salesOrder.Remark.Contains("TAKE-AWAY") ||
                                                salesOrder.Remark.Contains("DELIVERY") ||
                                                salesOrder.Remark.Contains("GOFOOD") ||
                                                salesOrder.Remark.Contains("GRABFOOD") ||
                                                salesOrder.Remark.Contains("SHOPEEFOOD") ||
                                                salesOrder.Remark.Contains("TRAVELOKA-EATS"))
                                        {
                                            data.Append(String.Format("{0} ({1})", salesOrder.Remark, salesOrder.TableNo));
                                        }
                                        else
                                        {
                                            if (salesOrder.WithQueue && salesOrder.QueueNo != null && salesOrder.QueueNo.Length > 0)
                                            {
                                                data.Append(String.Format("Q No. {0} ({1})", salesOrder.QueueNo, salesOrder.TableNo));
                                            }
                                            else
                                            {
                                                data.Append(salesOrder.TableNo);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (salesOrder.WithQueue && salesOrder.QueueNo != null && salesOrder.QueueNo.Length > 0)
                                        {
                                            data.Append(String.Format("Q No. {0} ({1})", salesOrder.QueueNo, salesOrder.TableNo));
                                        }
                                        else
                                        {
                                            data.Append(salesOrder.TableNo);
                                        }
                                    }
                                }
                                else
                                {
                                    // Without a table, a known channel Remark is shown alone or
                                    // after the queue number, and an unknown Remark is replaced by
                                    // the queue number when there is one. With neither table nor
                                    // Remark, the heading was reached only through WithQueue, and
                                    // an empty QueueNo leaves an empty line.
                                    if (salesOrder.Remark != null && salesOrder.Remark.Length > 0)
                                    {
                                        if (salesOrder.Remark.Contains("DINE-IN") ||
                                                salesOrder.Remark.Contains("TAKE-AWAY") ||
                                                salesOrder.Remark.Contains("DELIVERY") ||
                                                salesOrder.Remark.Contains("GOFOOD") ||
                                                salesOrder.Remark.Contains("GRABFOOD") ||
                                                salesOrder.Remark.Contains("SHOPEEFOOD") ||
                                                salesOrder.Remark.Contains("TRAVELOKA-EATS"))
                                        {
                                            if (salesOrder.WithQueue && salesOrder.QueueNo != null && salesOrder.QueueNo.Length > 0)
                                            {
                                                data.Append(String.Format("Q No. {0} ({1})", salesOrder.QueueNo, salesOrder.Remark));
                                            }
                                            else
                                            {
                                                data.Append(salesOrder.Remark);
                                            }
                                        }
                                        else
                                        {
                                            if (salesOrder.WithQueue && salesOrder.QueueNo != null && salesOrder.QueueNo.Length > 0)
                                            {
                                                data.Append(String.Format("Q No. {0}", salesOrder.QueueNo));
                                            }
                                            else
                                            {
                                                data.Append(salesOrder.Remark);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (salesOrder.WithQueue && salesOrder.QueueNo != null && salesOrder.QueueNo.Length > 0)
                                        {
                                            data.Append(String.Format("Q No. {0}", salesOrder.QueueNo));
                                        }
                                        else
                                        {
                                            data.Append(salesOrder.Remark);
                                        }
                                    }
                                }
                                data.Append("\n");
                                if (isOPOS)
                                {
                                    if (!isNoFormat)
                                    {
                                        data.Append(((char)27).ToString() + "|lA");
                                    }
                                }
                                else
                                {
                                    data.Append(((char)27).ToString() + "a0");
                                }
                                data.Append("\n");
                            }

                            // Counts printed course lines so that the three-newline gap goes
                            // between courses and not before the first. Courses with no Items are
                            // skipped and not counted, but a course with Items prints its name
                            // even when none of the current items match it.
                            int courseLineCounter = 0;
                            foreach (var courseLine in courseExtra.CourseLines)
                            {
                                if (courseLine.Items != null && courseLine.Items.Count > 0)
                                {
                                    if (courseLineCounter > 0)
                                    {
                                        data.Append("\n\n\n");
                                    }
                                    data.Append(courseLine.Name);
                                    data.Append("\n");

                                    foreach (var orderItem in actualOrderItems)
                                    {
                                        // Membership is decided by IsOrderItemInCourseLine, so an
                                        // item that matches several courses is printed under each
                                        // of them.
                                        if (courseLine.IsOrderItemInCourseLine(orderItem))
                                        {
                                            PopulateOrderItemReceiptGroupTextData(salesOrder, orderItem, data, courseLine);
                                        }
                                    }

                                    courseLineCounter++;
                                }

                            }

                            {
                                // Items from actualOrderItems that are found in the list returned
                                // by getNonCategorizedCourseLineOrderItems are printed under an
                                // Uncategorized heading, after three newlines. That list is also
                                // passed to the renderer, together with a null course line.
                                List<CourseLineOrderItem> nonCategorizedCourseLineOrderItems = getNonCategorizedCourseLineOrderItems(actualOrderItems, courseExtra.CourseLines);

                                if (nonCategorizedCourseLineOrderItems.Count > 0)
                                {
                                    data.Append("\n\n\n");
                                    data.Append("Uncategorized");
                                    data.Append("\n");

                                    foreach (var orderItem in actualOrderItems)
                                    {
                                        if (isOrderItemInCourseLineOrderItems(orderItem, nonCategorizedCourseLineOrderItems))
                                        {
                                            PopulateOrderItemReceiptGroupTextData(salesOrder, orderItem, data, null, nonCategorizedCourseLineOrderItems);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            //Normal Printing Process 
                            StringBuilder additionData = new StringBuilder();

                            // Each item is rendered into its own buffer first. Items that produce
                            // no text are dropped, and the heading below is written only when at
                            // least one item produced text.
                            foreach (var orderItem in actualOrderItems)
                            {
                                StringBuilder parentData = new StringBuilder();
                                PopulateOrderItemReceiptGroupTextData(salesOrder, orderItem, parentData);
                                if (parentData.Length > 0)
                                {

                                    // With [AC] on a raw printer and a table number, every item
                                    // gets its own centred table line above it. Below it come a
                                    // timestamp, a === line and the same closing sequence that
                                    // ends a label, so each item is closed separately.
                                    if (salesOrder.PrinterName != null && salesOrder.PrinterName.Contains("[AC]") && !isOPOS
                                        && salesOrder.TableNo != null && salesOrder.TableNo.Length > 0)
                                    {
                                        additionData.Append(((char)27).ToString() + "a1");
                                        additionData.Append(salesOrder.TableNo);
                                        additionData.Append("\n");
                                        additionData.Append(((char)27).ToString() + "a0");
                                    }

                                    additionData.Append(parentData);

                                    if (salesOrder.PrinterName != null && salesOrder.PrinterName.Contains("[AC]") && !isOPOS)
                                    {
                                        additionData.Append("\n");
                                        additionData.Append(DateTime.Now.ToString("dd MMM yyyy HH:mm"));
                                        additionData.Append("\n");
                                        additionData.Append("===");
                                        additionData.Append("\n");
                                        additionData.Append("\n\n\n");  //3
                                        additionData.Append(((char)27).ToString() + "i");
                                        additionData.Append(((char)13).ToString() + (char)10);
                                    }
                                }
                            }

                            // The heading is built after the items but lands before them, because
                            // data receives the heading first and then additionData.
                            if (additionData.Length > 0)
                            {
                                hasNormalItem = true;

                                // Same heading condition as the course path. Since && binds
                                // tighter than ||, the Remark null and length checks guard only
                                // the channel tests.
                                if (salesOrder.Remark != null && salesOrder.Remark.Length > 0 &&
                                    (salesOrder.Remark.Contains("DINE-IN") ||
                                    salesOrder.Remark.Contains("TAKE-AWAY") ||
                                    salesOrder.Remark.Contains("DELIVERY") ||
                                    salesOrder.Remark.Contains("GOFOOD") ||
                                    salesOrder.Remark.Contains("GRABFOOD") ||
                                    salesOrder.Remark.Contains("SHOPEEFOOD") ||
                                    salesOrder.Remark.Contains("TRAVELOKA-EATS")) ||
                                    (salesOrder.TableNo != null && salesOrder.TableNo.Length > 0) ||
                                    salesOrder.WithQueue)
                                {

                                    if (isOPOS)
                                    {
                                        if (!isNoFormat)
                                        {
                                            data.Append(((char)27).ToString() + "|cA");
                                        }
                                    }
                                    else
                                    {
                                        data.Append(((char)27).ToString() + "a1");
                                    }

                                    // With a table, when queueing is active, GetQueueNo is
                                    // non-empty and PrinterName has [QB], the heading is Remark
                                    // (table) with the queue number on a second line, masked when
                                    // [Q*] is also present. Example: Remark DINE-IN, TableNo 12
                                    // and an OrderNo ending in 456 with no prefix give "DINE-IN
                                    // (12)" then "Q No. 456", or "Q No. **56" with [Q*]. Otherwise
                                    // the heading is just Remark (table) or the bare table number.
                                    if (salesOrder.TableNo != null && salesOrder.TableNo.Length > 0)
                                    {
                                        if (salesOrder.WithQueue && GetQueueNo(salesOrder).Length > 0 && salesOrder.PrinterName.Contains("[QB]"))
                                        {
                                            data.Append(String.Format("{0} ({1})", salesOrder.Remark, salesOrder.TableNo));
                                            data.Append("\n");
                                            if (salesOrder.PrinterName.Contains("[Q*]"))
                                            {
                                                data.Append(String.Format("Q No. {0}", GetQueueNoMasking(salesOrder)));
                                            }
                                            else
                                            {
                                                data.Append(String.Format("Q No. {0}", GetQueueNo(salesOrder)));
                                            }
                                        }
                                        else
                                        {
                                            if (salesOrder.Remark != null && salesOrder.Remark.Length > 0)
                                            {
                                                data.Append(String.Format("{0} ({1})", salesOrder.Remark, salesOrder.TableNo));
                                            }
                                            else
                                            {
                                                data.Append(salesOrder.TableNo);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Without a table and with an empty Remark, only the
                                        // queue number is written before the newline, when
                                        // there is one.
                                        if (salesOrder.Remark != null && salesOrder.Remark.Length > 0)
                                        {
                                            // With a Remark and a queue number, [QB] writes an
                                            // empty line first and allows masking. Without [QB]
                                            // the number is always unmasked, e.g. "Q No. 456
                                            // (DELIVERY)".
                                            if (salesOrder.WithQueue && GetQueueNo(salesOrder).Length > 0)
                                            {
                                                if (salesOrder.PrinterName.Contains("[QB]"))
                                                {
                                                    data.Append("\n");
                                                    if (salesOrder.PrinterName.Contains("[Q*]"))
                                                    {
                                                        data.Append(String.Format("Q No. {0} ({1})", GetQueueNoMasking(salesOrder), salesOrder.Remark));
                                                    }
                                                    else
                                                    {
                                                        data.Append(String.Format("Q No. {0} ({1})", GetQueueNo(salesOrder), salesOrder.Remark));
                                                    }
                                                }
                                                else
                                                {
                                                    data.Append(String.Format("Q No. {0} ({1})", GetQueueNo(salesOrder), salesOrder.Remark));
                                                }
                                            }
                                            else
                                            {
                                                data.Append(salesOrder.Remark);
                                            }
                                        }
                                        else if (salesOrder.WithQueue && GetQueueNo(salesOrder).Length > 0)
                                        {
                                            data.Append(String.Format("Q No. {0}", GetQueueNo(salesOrder)));
                                        }
                                    }
                                    // Ends the heading line and restores left alignment before the
                                    // items.
                                    data.Append("\n");
                                    if (isOPOS)
                                    {
                                        if (!isNoFormat)
                                        {
                                            data.Append(((char)27).ToString() + "|lA");
                                        }
                                    }
                                    else
                                    {
                                        data.Append(((char)27).ToString() + "a0");
                                    }
                                }
                                data.Append(additionData);
                            }
                        }
                    }

                    // Take-away section, built like the normal path but under its own TAKE-AWAY
                    // heading. It never uses course grouping.
                    if (actualOrderItemsTakeAway != null && actualOrderItemsTakeAway.Count > 0)
                    {
                        StringBuilder additionData = new StringBuilder();

                        foreach (var orderItem in actualOrderItemsTakeAway)
                        {
                            StringBuilder parentData = new StringBuilder();
                            PopulateOrderItemReceiptGroupTextData(salesOrder, orderItem, parentData);
                            if (parentData.Length > 0)
                            {
                                if (salesOrder.PrinterName != null && salesOrder.PrinterName.Contains("[AC]") && !isOPOS &&
                                    salesOrder.TableNo != null && salesOrder.TableNo.Length > 0)
                                {
                                    additionData.Append(((char)27).ToString() + "a1");
                                    additionData.Append(salesOrder.TableNo);
                                    additionData.Append("\n");
                                    additionData.Append(((char)27).ToString() + "a0");
                                }

                                additionData.Append(parentData);

                                // The closing block here also requires the buffer to hold more
                                // than three characters.
                                if (salesOrder.PrinterName != null && salesOrder.PrinterName.Contains("[AC]") && !isOPOS && additionData.Length > 3 )
                                {
                                    additionData.Append("\n");
                                    additionData.Append(DateTime.Now.ToString("dd MMM yyyy HH:mm"));
                                    additionData.Append("\n");
                                    additionData.Append("===");
                                    additionData.Append("\n");
                                    additionData.Append("\n\n\n");  //3
                                    additionData.Append(((char)27).ToString() + "i");
                                    additionData.Append(((char)13).ToString() + (char)10);
                                }

                            }

                        }

                        if (additionData.Length > 0)
                        {
                            // When the main section printed items, the style is reset and a dashed
                            // rule is drawn before the take-away heading. The title font is then
                            // restored for items unless normal font is requested. After a
                            // course-layout main section no separator is printed, since
                            // hasNormalItem stays false there.
                            if (hasNormalItem)
                            {
                                if (isOPOS)
                                {
                                    if (!isNoFormat)
                                    {
                                        data.Append(((char)27).ToString() + "|N");
                                        data.Append(((char)27).ToString() + "|cA");
                                    }
                                }
                                else
                                {
                                    data.Append(((char)27).ToString() + "!" + (char)0);
                                    data.Append(((char)13).ToString());
                                    data.Append(((char)27).ToString() + "c6" + (char)1);
                                    data.Append(((char)27).ToString() + "R3" + (char)13 + (char)10);
                                    data.Append(((char)27).ToString() + "a0");
                                }

                                for (int i = 0; i < salesOrder.NumberCols; i++)
                                {
                                    data.Append("-");
                                }
                                data.Append("\n");

                                if (!isPrintKitchenNormalFont)
                                {
                                    if (isOPOS)
                                    {
                                        if (!isNoFormat)
                                        {
                                            data.Append(((char)27).ToString() + "|2C");
                                        }
                                    }
                                    else
                                    {
                                        data.Append(((char)27).ToString() + "!" + (char)36);
                                    }
                                }
                            }

                            if (isOPOS)
                            {
                                if (!isNoFormat)
                                {
                                    data.Append(((char)27).ToString() + "|cA");
                                }
                            }
                            else
                            {
                                data.Append(((char)27).ToString() + "a1");
                            }

                            // Take-away heading. Example: TableNo 5 gives "TAKE-AWAY (5)". With
                            // queueing, a non-empty GetQueueNo and [QB], it becomes "TAKE-AWAY
                            // (5)" above "Q No. 456", or the masked form with [Q*]. Without [QB]
                            // the queue number never appears here.
                            if (salesOrder.TableNo != null && salesOrder.TableNo.Length > 0)
                            {
                                if (salesOrder.WithQueue && GetQueueNo(salesOrder).Length > 0 && salesOrder.PrinterName.Contains("[QB]"))
                                {
                                    if (salesOrder.PrinterName.Contains("[Q*]"))
                                    {
                                        data.Append(String.Format("TAKE-AWAY ({0})\nQ No. {1}", salesOrder.TableNo, GetQueueNoMasking(salesOrder)));
                                    }
                                    else
                                    {
                                        data.Append(String.Format("TAKE-AWAY ({0})\nQ No. {1}", salesOrder.TableNo, GetQueueNo(salesOrder)));
                                    }
                                }
                                else
                                {
                                    data.Append(String.Format("TAKE-AWAY ({0})", salesOrder.TableNo));
                                }
                            }
                            else
                            {
                                // No table: the same rule with a plain TAKE-AWAY line. The masked
                                // variant leaves a trailing space after the number.
                                if (salesOrder.WithQueue && GetQueueNo(salesOrder).Length > 0 && salesOrder.PrinterName.Contains("[QB]"))
                                {
                                    if (salesOrder.PrinterName.Contains("[Q*]"))
                                    {
                                        data.Append(String.Format("TAKE-AWAY\nQ No. {0} ", GetQueueNoMasking(salesOrder)));
                                    }
                                    else
                                    {
                                        data.Append(String.Format("TAKE-AWAY\nQ No. {0}", GetQueueNo(salesOrder)));
                                    }
                                }
                                else
                                {
                                    data.Append("TAKE-AWAY");
                                }
                            }
                            data.Append("\n");
                            if (isOPOS)
                            {
                                if (!isNoFormat)
                                {
                                    data.Append(((char)27).ToString() + "|lA");
                                }
                            }
                            else
                            {
                                data.Append(((char)27).ToString() + "a0");
                            }
                            data.Append("\n");
                            data.Append(additionData);
                        }
                        
                    }
                }

                // Order notes follow both sections and are printed even when OrderItems is null.
                if (salesOrder.Notes != null && salesOrder.Notes.Length > 0)
                {
                    data.Append("\n");
                    data.Append(salesOrder.Notes);
                    data.Append("\n");
                }

                // With [FT] on a raw printer, a time 15 minutes after printing is appended;
                // printing at 10:00 shows 10:15. The length check requires more than three
                // characters, and the raw header block always supplies them.
                if (salesOrder.PrinterName != null && salesOrder.PrinterName.Contains("[FT]") && !isOPOS && data.Length > 3)
                {
                    data.Append("\n");
                    data.Append(DateTime.Now.AddMinutes(15).ToString("dd MMM yyyy HH:mm"));
                }

                // Two trailing newlines are added unless [AC] is used on a raw printer, where each
                // item already ended with its own closing block. A null PrinterName counts as
                // having no tags.
                if ((salesOrder.PrinterName == null || !salesOrder.PrinterName.Contains("[AC]")) || isOPOS)
                {
                    data.Append("\n\n");
                }

                // [2L] adds two more trailing newlines on either printer type.
                if (salesOrder.PrinterName != null && salesOrder.PrinterName.Contains("[2L]"))
                {
                    data.Append("\n\n");
                }

                // OPOS output ends with |fP. Raw output gets no final sequence here, only the
                // per-item closing blocks written under [AC].
                if (isOPOS)
                {
                    data.Append(((char)27).ToString() + "|fP");
                }

                return data.ToString();
            }
            catch (PosControlException pce)
            {
                // Both catches rethrow, so failures reach the caller instead of becoming empty
                // text as in the other builders.
                throw pce;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Derives a queue number from the last three characters of OrderNo, with QueuePrefix in
        /// front when it is set. Only a queueing order whose OrderNo is longer than 12 characters
        /// qualifies. Anything else, including a null OrderNo, gives an empty string, which callers
        /// test to skip queue lines. Example: a 13-character OrderNo ending in 456 gives "456", or
        /// "A456" with prefix A; a 12-character OrderNo gives an empty string.
        /// </summary>
        public static string GetQueueNo(SalesOrder salesOrder)
        {
            if (salesOrder.WithQueue && salesOrder.OrderNo != null && salesOrder.OrderNo.Length > 12)
            {
                if (salesOrder.QueuePrefix != null && salesOrder.QueuePrefix.Length > 0)
                {
                    return string.Format("{0}{1}", salesOrder.QueuePrefix, salesOrder.OrderNo.Substring(salesOrder.OrderNo.Length - 3));
                }
                else {
                    return string.Format("{0}", salesOrder.OrderNo.Substring(salesOrder.OrderNo.Length - 3));
                }
                
            }

            return "";
        }

        /// <summary>
        /// Same qualifying rule as GetQueueNo, but it keeps only the last two characters and puts
        /// two asterisks before them. Example: an OrderNo ending in 456 gives "**56", or "A**56"
        /// with prefix A; the prefix stays readable.
        /// </summary>
        public static string GetQueueNoMasking(SalesOrder salesOrder)
        {
            if (salesOrder.WithQueue && salesOrder.OrderNo != null && salesOrder.OrderNo.Length > 12)
            {
                if (salesOrder.QueuePrefix != null && salesOrder.QueuePrefix.Length > 0)
                {
                    return string.Format("{0}**{1}", salesOrder.QueuePrefix, salesOrder.OrderNo.Substring(salesOrder.OrderNo.Length - 2));
                }
                else {
                    return string.Format("**{0}", salesOrder.OrderNo.Substring(salesOrder.OrderNo.Length - 2));
                }
                
            }

            return "";
        }

        /// <summary>
        /// Builds a test page: a title, a dashed rule, an item/amount header row sized by
        /// GetReceiptSummaryLabelCols and GetReceiptSummaryAmountCols, and a closing rule. Only
        /// NumberCols and these column helpers are read from the order. Any exception gives an
        /// empty string.
        /// </summary>
        private static string PrintTestData(SalesOrder salesOrder, bool isOPOS, bool isNoFormat)
        {
            try
            {
                StringBuilder data = new StringBuilder();

                // Same opening block as the kitchen ticket, with the OPOS sequences skipped when
                // isNoFormat is true.
                if (isOPOS)
                {
                    if (!isNoFormat)
                    {
                        data.Append(((char)27).ToString() + "|N");
                        data.Append(((char)27).ToString() + "|cA");
                    }
                }
                else
                {
                    data.Append(((char)27).ToString() + "!" + (char)0);
                    data.Append(((char)13).ToString());
                    data.Append(((char)27).ToString() + "c6" + (char)1);
                    data.Append(((char)27).ToString() + "R3" + (char)13 + (char)10);
                    data.Append(((char)27).ToString() + "a1");
                }

                data.Append(Properties.Resources.test_print);
                data.Append("\n\n");

                // Switches back from the title alignment before the rule and the header row.
                if (isOPOS)
                {
                    if (!isNoFormat)
                    {
                        data.Append(((char)27).ToString() + "|N");
                    }
                }
                else
                {
                    data.Append(((char)27).ToString() + "a0");
                }

                data.Append("\n");

                for (int i = 0; i < salesOrder.NumberCols; i++)
                {
                    data.Append("-");
                }
                data.Append("\n");

                // Header row with the two labels pushed to the outer edges of their column widths.
                data.Append(Properties.Resources.item.PadRight(salesOrder.GetReceiptSummaryLabelCols()));
                data.Append(Properties.Resources.amount.PadLeft(salesOrder.GetReceiptSummaryAmountCols()));
                data.Append("\n");

                for (int i = 0; i < salesOrder.NumberCols; i++)
                {
                    data.Append("-");
                }

                data.Append("\n");
                data.Append("\n\n");

                // OPOS output ends with |fP; raw output has no closing sequence.
                if (isOPOS)
                {
                    data.Append(((char)27).ToString() + "|fP");
                }

                return data.ToString();
            }
            catch (PosControlException)
            {
                // A failure gives an empty string instead of an exception.
                return "";
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
