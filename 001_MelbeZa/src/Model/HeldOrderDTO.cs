/*
 * Turns a held SalesOrder into a list row with a title, an item summary, a time text and an amount
 * text. ConvertFrom picks the time format by how far the order time is from now. It builds the
 * title from the table number, customer name or remark, and joins item quantities and names into
 * the description. The source order is kept in SalesOrder.
 */
using MelbeZa.Helper;
using MelbeZa.Model.db;
using MelbeZa.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelbeZa.Model
{
    public class HeldOrderDTO
    {
        public String Title { get; set; }
        public String Description { get; set; }
        public SalesOrder SalesOrder { get; set; }
        public bool IsSelected { get; set; } = false;

        public String Time { get; set; }
        public String Amount { get; set; }

        /// <summary>
        /// An empty description makes this false, as for an order with no items.
        /// </summary>
        public bool HasDescription
        {
            get
            {
                return Description != null && Description.Length > 0;
            }
        }


        public static HeldOrderDTO ConvertFrom(SalesOrder heldOrder)
        {
            String title = "";
            String time = "";
            String description = null;

            // Comparisons use local time: orders from today show only "HH:mm", earlier orders this
            // year add the day and short month, and older orders also add the year.
            if (DateTime.Now.Date == heldOrder.OrderTime.Date)
            {
                time = heldOrder.OrderTime.ToString("HH:mm");
            } 
            else if(DateTime.Now.Year == heldOrder.OrderTime.Year)
            {
                time = heldOrder.OrderTime.ToString("dd MMM HH:mm");
            }
            else
            {
                time = heldOrder.OrderTime.ToString("dd MMM yyyy HH:mm");
            }

            String amount = String.Format("{0} {1}", Properties.Resources.currency_symbol, heldOrder.FOrderAmount);

            // Customer name wins over remark. With a table, the chosen text follows the table
            // resource and number after a dash, so table "5" and remark "window" give the table
            // label then "5-window". With no table, customer name or remark, the title stays
            // empty.
            if(heldOrder.TableNo != null && heldOrder.TableNo.Length > 0)
            {
                if (heldOrder.CustomerName != null && heldOrder.CustomerName.Length > 0)
                {
                    title = String.Format("{0} {1}-{2}", Properties.Resources.table, heldOrder.TableNo, heldOrder.CustomerName);
                }else if(heldOrder.Remark != null && heldOrder.Remark.Length > 0)
                {
                    title = String.Format("{0} {1}-{2}", Properties.Resources.table, heldOrder.TableNo, heldOrder.Remark);
                }
                else
                {
                    title = String.Format("{0} {1}", Properties.Resources.table, heldOrder.TableNo);
                }
            } 
            else
            {
                if (heldOrder.CustomerName != null && heldOrder.CustomerName.Length > 0)
                {
                    title = String.Format("{0}", heldOrder.CustomerName);
                }
                else if (heldOrder.Remark != null && heldOrder.Remark.Length > 0)
                {
                    title = String.Format("{0}", heldOrder.Remark);
                }
            }

            List<String> items = new List<String>();
            foreach (SalesOrderItem orderItem in heldOrder.OrderItems)
            {
                // A non-empty variant name is appended after a dash, so quantity 2 of "Tea" with
                // variant "Hot" becomes "2x Tea - Hot" when NumberFormat renders 2 as "2".
                if(orderItem.ItemVariantName != null && orderItem.ItemVariantName.Length > 0)
                {
                    items.Add(String.Format("{0}x {1} - {2}", NumberFormat.ToString(orderItem.Qty), orderItem.ItemName, orderItem.ItemVariantName));
                }
                else
                {
                    items.Add(String.Format("{0}x {1}", NumberFormat.ToString(orderItem.Qty), orderItem.ItemName));
                }
                
            }

            // Zero items join to an empty string, not null.
            description = String.Join(", ", items);


            return new HeldOrderDTO()
            {
                Title = title,
                Description = description,
                SalesOrder = heldOrder,
                Time = time,
                Amount = amount
            };
        }
    }
}
