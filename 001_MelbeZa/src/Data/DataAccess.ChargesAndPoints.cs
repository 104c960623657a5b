/*
 * Partial DataAccess members that change a sales order's charges, customer, loyalty points,
 * remarks and shipping data, each inside one transaction opened on _dbConn. The charge, customer,
 * points and shipping-cost methods set fields on the passed order, run one or more Recalculate
 * calls on the transaction's connection, commit, and then reload the order with GetSalesOrderById
 * so callers get the stored state. The plain setters for table number, remark, customer name,
 * notes, collection info and shipping info instead call Update and return the same object they
 * changed, without reloading. Several methods first create the order with CreateSalesOrder when
 * given null. Applying or removing a service charge or tax also writes a TransLog row holding the
 * old and new amount. On any exception the transaction is rolled back and the exception rethrown.
 */
using System;
using System.Data.SQLite;
using System.Linq;
using MelbeZa.Model;
using MelbeZa.Model.db;

namespace MelbeZa.Data
{
    public partial class DataAccess
    {
        /// <summary>
        /// Deletes an order and its rows bottom-up: the add-on and combo-product rows of each item
        /// first, then all item rows, then the order row, so no child row is left referring to a
        /// removed parent. Add-on and combo-product rows are removed only for items present in
        /// salesOrder.OrderItems, while item rows are removed by SalesOrderId whether or not they
        /// were loaded.
        /// </summary>
        public void DeleteSalesOrder(Model.db.SalesOrder salesOrder)
        {
            using (var trans = _dbConn.BeginTransaction())
            {
                try
                {
                    foreach (var orderItem in salesOrder.OrderItems)
                    {
                        trans.Connection.ExecuteNonQuery("DELETE FROM SalesOrderItemAddOn WHERE SalesOrderItemId = @Id", new { orderItem.Id });
                        trans.Connection.ExecuteNonQuery("DELETE FROM SalesOrderItemProduct WHERE SalesOrderItemId = @Id", new { orderItem.Id });
                    }

                    trans.Connection.ExecuteNonQuery("DELETE FROM SalesOrderItem WHERE SalesOrderId = @Id", new { salesOrder.Id });

                    trans.Connection.ExecuteNonQuery("DELETE FROM SalesOrder WHERE Id = @Id", new { salesOrder.Id });

                    // All four kinds of delete commit together, and a failure in any of them rolls
                    // back the whole set.
                    trans.Commit();

                }
                catch
                {
                    // Rollback then rethrow: the caller still sees the original exception, and
                    // none of this method's writes stay. The same pattern closes every method
                    // below.
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Stores the new service charge rate and recalculates through
        /// RecalculateSalesOrderManualServiceCharge rather than RecalculateSalesOrder, then logs
        /// the change. The rate is stored as given; the amount it produces is decided by the
        /// recalculation.
        /// </summary>
        public Model.db.SalesOrder ApplyServiceCharge(Store store, User user, string deviceId, Model.db.SalesOrder salesOrder, decimal serviceChargeRate)
        {
            using (var trans = _dbConn.BeginTransaction())
            {
                try
                {
                    salesOrder.ServiceChargeRate = serviceChargeRate;
                    // The recalculated order replaces the local reference, so the log below reads
                    // the new ServiceChargeAmount.
                    salesOrder = this.RecalculateSalesOrderManualServiceCharge(trans.Connection, store, salesOrder);

                    // The log's Action text always starts from 0, whatever charge the order had
                    // before; for example, a recalculated charge of 5000 is logged as 0 -> 5000 in
                    // Helper.NumberFormat form.
                    Model.db.TransLog transLog = new Model.db.TransLog()
                    {
                        Id = Guid.NewGuid().ToString(),
                        StoreId = Store.Id,
                        ObjectType = (int)TransLogObjectType.SALES_ORDER,
                        ObjectId = salesOrder.Id,
                        ObjectRef = salesOrder.OrderNo,
                        ActionById = user.Id,
                        ActionByName = user.Name,
                        ActionType = Model.db.TransLogActionType.APPLY_SVC_CHARGE.ToString(),
                        Action = String.Format("{0} -> {1}", 
                            Helper.NumberFormat.ToString(0m),
                            Helper.NumberFormat.ToString(salesOrder.ServiceChargeAmount)),
                        ActionTime = DateTime.Now
                    };
                    // The log row is written on the same connection inside the transaction, so it
                    // commits or rolls back together with the rate change.
                    transLog.Save(trans.Connection);

                    trans.Commit();
                    // Reloaded after commit so the caller gets the stored order, including
                    // anything the recalculation wrote, not the working copy.
                    salesOrder = GetSalesOrderById(salesOrder.Id, true, false);
                    return salesOrder;

                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Logs the current service charge amount as the old value, then sets the rate to zero and
        /// recalculates with the standard RecalculateSalesOrder.
        /// </summary>
        public Model.db.SalesOrder RemoveServiceCharge(Store store, User user, string deviceId, Model.db.SalesOrder salesOrder)
        {
            using (var trans = _dbConn.BeginTransaction())
            {
                try
                {
                    // The log is built before the rate is cleared, because after the recalculation
                    // ServiceChargeAmount would no longer hold the amount being removed.
                    Model.db.TransLog transLog = new Model.db.TransLog()
                    {
                        Id = Guid.NewGuid().ToString(),
                        StoreId = Store.Id,
                        ObjectType = (int)TransLogObjectType.SALES_ORDER,
                        ObjectId = salesOrder.Id,
                        ObjectRef = salesOrder.OrderNo,
                        ActionById = user.Id,
                        ActionByName = user.Name,
                        ActionType = Model.db.TransLogActionType.REMOVE_SVC_CHARGE.ToString(),
                        Action = String.Format("{0} -> {1}", 
                            Helper.NumberFormat.ToString(salesOrder.ServiceChargeAmount),
                            Helper.NumberFormat.ToString(0m)),
                        ActionTime = DateTime.Now
                    };
                    transLog.Save(trans.Connection);

                    salesOrder.ServiceChargeRate = 0;                    
                    salesOrder = this.RecalculateSalesOrder(trans.Connection, store, salesOrder);

                    
                    trans.Commit();
                    salesOrder = GetSalesOrderById(salesOrder.Id, true, false);
                    return salesOrder;

                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Counterpart of ApplyServiceCharge for tax: store the rate, recalculate, then log 0 -&gt;
        /// TaxAmount. The log must come after the recalculation for TaxAmount to hold the new
        /// value.
        /// </summary>
        public Model.db.SalesOrder ApplyTax(Store store, User user, string deviceId, Model.db.SalesOrder salesOrder, decimal taxRate)
        {
            using (var trans = _dbConn.BeginTransaction())
            {
                try
                {
                    salesOrder.TaxRate = taxRate;
                    salesOrder = this.RecalculateSalesOrder(trans.Connection, store, salesOrder);

                    Model.db.TransLog transLog = new Model.db.TransLog()
                    {
                        Id = Guid.NewGuid().ToString(),
                        StoreId = Store.Id,
                        ObjectType = (int)TransLogObjectType.SALES_ORDER,
                        ObjectId = salesOrder.Id,
                        ObjectRef = salesOrder.OrderNo,
                        ActionById = user.Id,
                        ActionByName = user.Name,
                        ActionType = Model.db.TransLogActionType.APPLY_TAX.ToString(),
                        Action = String.Format("{0} -> {1}",
                            Helper.NumberFormat.ToString(0m),
                            Helper.NumberFormat.ToString(salesOrder.TaxAmount)),
                        ActionTime = DateTime.Now
                    };
                    transLog.Save(trans.Connection);

                    trans.Commit();
                    salesOrder = GetSalesOrderById(salesOrder.Id, true, false);
                    return salesOrder;

                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Counterpart of RemoveServiceCharge for tax: log the current TaxAmount first, then clear
        /// TaxRate and recalculate.
        /// </summary>
        public Model.db.SalesOrder RemoveTax(Store store, User user, string deviceId, Model.db.SalesOrder salesOrder)
        {
            using (var trans = _dbConn.BeginTransaction())
            {
                try
                {
                    Model.db.TransLog transLog = new Model.db.TransLog()
                    {
                        Id = Guid.NewGuid().ToString(),
                        StoreId = Store.Id,
                        ObjectType = (int)TransLogObjectType.SALES_ORDER,
                        ObjectId = salesOrder.Id,
                        ObjectRef = salesOrder.OrderNo,
                        ActionById = user.Id,
                        ActionByName = user.Name,
                        ActionType = Model.db.TransLogActionType.REMOVE_TAX.ToString(),
                        Action = String.Format("{0} -> {1}",
                            Helper.NumberFormat.ToString(salesOrder.TaxAmount),
                            Helper.NumberFormat.ToString(0m)),
                        ActionTime = DateTime.Now
                    };
                    transLog.Save(trans.Connection);

                    salesOrder.TaxRate = 0;
                    salesOrder = this.RecalculateSalesOrder(trans.Connection, store, salesOrder);

                    trans.Commit();
                    salesOrder = GetSalesOrderById(salesOrder.Id, true, false);
                    return salesOrder;

                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
        }

        
        /// <summary>
        /// Sets the order-type remark, derives the service charge and tax rates from it and from
        /// store settings, and then reruns the full recalculation chain. A null order is created
        /// first on the same connection, so that creation is rolled back too if a later step fails.
        /// </summary>
        public Model.db.SalesOrder SetInAway(Store store, User user, string deviceId, Model.db.SalesOrder salesOrder, string remark)
        {
            using (var trans = _dbConn.BeginTransaction())
            {
                try
                {

                    if (salesOrder == null)
                    {
                        salesOrder = CreateSalesOrder(trans.Connection, store, user, deviceId);
                    }

                    salesOrder.Remark = remark;

                    // A null remark skips all rate rules and leaves the existing rates as they
                    // were; any remark not matched below does the same.
                    if(salesOrder.Remark != null)
                    {
                        // Dine-in takes the store's service charge rate, and the store's tax rate
                        // only when prices exclude tax; with tax-inclusive prices TaxRate keeps
                        // its previous value. Example: store rate 10 and tax 11 with
                        // PriceTaxIncluded false gives ServiceChargeRate 10 and TaxRate 11.
                        if(salesOrder.Remark.Equals("DINE-IN"))
                        {
                            salesOrder.ServiceChargeRate = store.ServiceChargeRate;
                            
                            if(!store.PriceTaxIncluded)
                            {
                                salesOrder.TaxRate = store.TaxRate;
                            }                                                        
                        }
                        else if (salesOrder.Remark.Equals("TAKE-AWAY") && store.TakeAwayNoServiceCharge)
                        {
                            // Take-away clears the service charge only when the store flag says
                            // so; otherwise the previous rate stays.
                            salesOrder.ServiceChargeRate = 0;                                                                                                               
                        }

                        // Checked apart from the service charge branch, so a take-away order can
                        // lose its tax, its service charge, both or neither, depending on the two
                        // store flags.
                        if (salesOrder.Remark.Equals("TAKE-AWAY") && store.TakeAwayNoTax)
                        {
                            salesOrder.TaxRate = 0;
                        }

                        // Delivery-platform remarks set both rates outright in either direction,
                        // overwriting whatever an earlier remark had applied. Tax needs both the
                        // delivery tax flag and tax-exclusive prices; for instance,
                        // FoodDeliveryWithTax true with PriceTaxIncluded true still gives TaxRate
                        // 0.
                        if(salesOrder.Remark.Equals("GOFOOD") || salesOrder.Remark.Equals("GRABFOOD") || salesOrder.Remark.Equals("SHOPEEFOOD")
                            || salesOrder.Remark.Equals("TRAVELOKA-EATS") || salesOrder.Remark.Equals("MAXIMFOOD"))
                        {
                            if (Store.FoodDeliveryWithServiceCharge)
                            {
                                salesOrder.ServiceChargeRate = store.ServiceChargeRate;
                            }
                            else
                            {
                                salesOrder.ServiceChargeRate = 0;
                            }

                            if(Store.FoodDeliveryWithTax && !store.PriceTaxIncluded)
                            {
                                salesOrder.TaxRate = store.TaxRate;
                            }
                            else
                            {
                                salesOrder.TaxRate = 0;
                            }
                        }                        

                    }

                                     
                    // Recalculation order is customer price, then item promo price, then
                    // order-level promos, then order totals. Each step returns the order used by
                    // the next, so a later step sees the earlier step's prices.
                    salesOrder = this.RecalculateCustomerPrice(trans.Connection, salesOrder, false);
                    salesOrder = this.RecalculateItemPromoPrice(trans.Connection, store, salesOrder);
                    salesOrder = this.RecalculatePromos(trans.Connection, store, deviceId, salesOrder);
                    salesOrder = this.RecalculateSalesOrder(trans.Connection, store, salesOrder);                    
                    
                    trans.Commit();                    

                    salesOrder = GetSalesOrderById(salesOrder.Id, true, false);

                    return salesOrder;

                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Assigns a customer to the order and resets what was tied to the previous one (redeemed
        /// items and points, voucher discount, beginning points), then reprices the order.
        /// </summary>
        public Model.db.SalesOrder SetCustomer(Store store, User user, string deviceId, Model.db.SalesOrder salesOrder, Model.db.Customer customer)
        {
            using (var trans = _dbConn.BeginTransaction())
            {
                try
                {

                    if (salesOrder == null)
                    {
                        salesOrder = CreateSalesOrder(trans.Connection, store, user, deviceId);
                    }

                    // Only a change of customer removes the redeemed items. RemoveRedeemPoints
                    // opens its own transaction on _dbConn and returns a reloaded order, which
                    // replaces the working copy here.
                    if(salesOrder.CustomerId != customer.Id)
                    {
                        salesOrder = RemoveRedeemPoints(store, salesOrder);
                    }

                    salesOrder.CustomerId = customer.Id;                    

                    salesOrder.CustomerName = customer.Name;
                    salesOrder.CustomerCode = customer.Code;
                    salesOrder.CustomerTypeId = customer.CustomerTypeId;
                    // A customer with CustomerTypeId of zero or less gets the type name Guest
                    // instead of its own type name.
                    if(customer.CustomerTypeId > 0)
                    {
                        salesOrder.CustomerTypeName = customer.CustomerTypeName;
                    } else
                    {
                        salesOrder.CustomerTypeName = "Guest";
                    }

                    // A voucher discount is cleared in full, DiscountRate and DiscountAmount
                    // included, but only when a voucher id is set; a discount without a voucher
                    // stays.
                    if(salesOrder.DiscountVoucherId > 0)
                    {
                        salesOrder.DiscountRate = 0;
                        salesOrder.DiscountAmount = 0;
                        salesOrder.DiscountVoucherId = 0;
                        salesOrder.DiscountVoucherCode = "";
                        salesOrder.DiscountName = "";
                    }

                    // Point figures are zeroed on every call, even when the customer is unchanged
                    // and the redeemed items were therefore left in place.
                    salesOrder.BeginningPoints = 0;
                    salesOrder.RedeemedPoints = 0;
                    salesOrder.RedeemedAmount = 0;
                    
                    // Customer-dependent prices are recomputed first so that promos and totals run
                    // on the new customer's prices.
                    salesOrder = this.RecalculateCustomerPrice(trans.Connection, salesOrder, false);
                    salesOrder = this.RecalculateItemPromoPrice(trans.Connection, store, salesOrder);
                    salesOrder = this.RecalculatePromos(trans.Connection, store, deviceId, salesOrder);
                    salesOrder = this.RecalculateSalesOrder(trans.Connection, store, salesOrder);
                    trans.Commit();

                    salesOrder = GetSalesOrderById(salesOrder.Id, true, false);

                    return salesOrder;

                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Stores who served the order. Unlike SetCustomer, this runs no recalculation, only
        /// Update, and then reloads.
        /// </summary>
        public Model.db.SalesOrder SetServedBy(Store store, User user, string deviceId, Model.db.SalesOrder salesOrder, Model.ServedBy servedBy)
        {
            using (var trans = _dbConn.BeginTransaction())
            {
                try
                {

                    if (salesOrder == null)
                    {
                        salesOrder = CreateSalesOrder(trans.Connection, store, user, deviceId);
                    }
                    
                    salesOrder.ServeById = servedBy.Id;
                    salesOrder.ServeByName = servedBy.Name;

                    salesOrder.Update(trans.Connection);

                    trans.Commit();
                    salesOrder = GetSalesOrderById(salesOrder.Id, true, false);

                    return salesOrder;

                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Stores the customer's starting points on the order and recalculates; beginningPoints is
        /// written as given, with no range check here.
        /// </summary>
        public Model.db.SalesOrder UpdateCustomerPoints(Store store, Model.db.SalesOrder salesOrder, decimal beginningPoints)
        {
            using (var trans = _dbConn.BeginTransaction())
            {
                try
                {
                    
                    salesOrder.BeginningPoints = beginningPoints;
                    
                    salesOrder = this.RecalculateSalesOrder(trans.Connection, store, salesOrder);

                    trans.Commit();
                    salesOrder = GetSalesOrderById(salesOrder.Id, true, false);
                    return salesOrder;
                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Stores the points redeemed and the money value the caller gives for them, then
        /// recalculates; neither value is checked against BeginningPoints here.
        /// </summary>
        public Model.db.SalesOrder UpdateRedeemPoints(Store store, Model.db.SalesOrder salesOrder, decimal redeemedPoints, decimal redeemedAmount)
        {
            using (var trans = _dbConn.BeginTransaction())
            {
                try
                {

                    salesOrder.RedeemedPoints = redeemedPoints;
                    salesOrder.RedeemedAmount = redeemedAmount;

                    salesOrder = this.RecalculateSalesOrder(trans.Connection, store, salesOrder);

                    trans.Commit();
                    salesOrder = GetSalesOrderById(salesOrder.Id, true, false);
                    return salesOrder;
                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Redeems points for a product by adding a new order item marked as redeemed and setting
        /// RedeemedPoints and RedeemedAmount from it.
        /// </summary>
        public Model.db.SalesOrder UpdateRedeemPointsWithProduct(Store store, User user, string deviceId, Model.db.SalesOrder salesOrder, RestResult.RedeemOption redeemOption, Model.db.Product product, Model.db.ProductVariant productVariant)
        {
            using (var trans = _dbConn.BeginTransaction())
            {
                try
                {

                    Model.db.SalesOrderItem newItem = InstantiateOrderItemByProduct(store, deviceId, product, productVariant);
                    newItem.SalesOrderId = salesOrder.Id;

                    // The negated redeem option id marks this item as a redemption;
                    // RemoveRedeemPoints looks for a negative ProductComboId together with the
                    // REDEEMED note. Example: option Id 7 gives ProductComboId -7.
                    newItem.ProductComboId = -1 * redeemOption.Id;
                    // OriginalPrice is always the product's sell price, while Price uses the
                    // variant's sell price when a variant is given.
                    newItem.OriginalPrice = product.SellPrice;
                    newItem.Price = productVariant == null ? product.SellPrice : productVariant.SellPrice;
                    newItem.Qty = redeemOption.Qty;
                    // Example: Qty 2 at Price 15000 gives Amount 30000, which also becomes
                    // RedeemedAmount below. TotalWeight uses the Weight set by
                    // InstantiateOrderItemByProduct.
                    newItem.Amount = newItem.Qty * newItem.Price;
                    newItem.TotalWeight = newItem.Qty * newItem.Weight;
                    newItem.Note = "REDEEMED";
                    newItem.Save(trans.Connection);

                    // Added to the in-memory list so RecalculateSalesOrder sees the new item
                    // alongside the existing ones.
                    salesOrder.OrderItems.Add(newItem);

                    salesOrder.RedeemedPoints = redeemOption.RedeemedPoints;
                    salesOrder.RedeemedAmount = newItem.Amount;                    

                    salesOrder = this.RecalculateSalesOrder(trans.Connection, store, salesOrder);

                    trans.Commit();
                    salesOrder = GetSalesOrderById(salesOrder.Id, true, false);
                    return salesOrder;
                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Undoes a point redemption: soft-deletes each redemption item, zeroes the point figures
        /// and recalculates, committing in its own transaction. Runs on its own and is also called
        /// from SetCustomer.
        /// </summary>
        public Model.db.SalesOrder RemoveRedeemPoints(Store store, Model.db.SalesOrder salesOrder)
        {
            using (var trans = _dbConn.BeginTransaction())
            {
                try
                {

                    // The item scan runs when points were redeemed or any item carries the
                    // REDEEMED note; an order with neither only has its figures zeroed and
                    // recalculated.
                    if(salesOrder.RedeemedPoints > 0 ||  salesOrder.OrderItems.Where(x => x.Note != null && x.Note.Equals("REDEEMED")).Count() > 0)
                    {
                        foreach(var orderItem in salesOrder.OrderItems)
                        {
                            // Both markers are required, so an item noted REDEEMED but with a zero
                            // or positive ProductComboId stays. Matching rows are flagged Deleted
                            // with a fresh UpdatedAt rather than removed.
                            if (orderItem.ProductComboId < 0 && orderItem.Note != null && orderItem.Note.Equals("REDEEMED"))
                            {
                                orderItem.Deleted = true;
                                orderItem.UpdatedAt = DateTime.Now;

                                orderItem.SoftDelete(trans.Connection);
                            }
                        }
                    }

                    salesOrder.RedeemedPoints = 0;
                    salesOrder.RedeemedAmount = 0;

                    salesOrder = this.RecalculateSalesOrder(trans.Connection, store, salesOrder);

                    trans.Commit();
                    salesOrder = GetSalesOrderById(salesOrder.Id, true, false);
                    return salesOrder;
                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Stores the table number with a plain Update, with no recalculation and no reload, so the
        /// returned object is the one passed in.
        /// </summary>
        public Model.db.SalesOrder SetTableNo(Model.db.SalesOrder salesOrder, string tableNo)
        {
            using (var trans = _dbConn.BeginTransaction())
            {
                try
                {

                    salesOrder.TableNo = tableNo;

                    salesOrder.Update(trans.Connection);

                    trans.Commit();                    

                    return salesOrder;
                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Stores the remark only. Unlike SetInAway, it leaves the service charge and tax rates
        /// alone and runs no recalculation, and it returns the working copy rather than a reload.
        /// </summary>
        public Model.db.SalesOrder SetRemark(Store store, User user, string deviceId, Model.db.SalesOrder salesOrder, string remark)
        {
            using (var trans = _dbConn.BeginTransaction())
            {
                try
                {

                    if (salesOrder == null)
                    {
                        salesOrder = CreateSalesOrder(trans.Connection, store, user, deviceId);
                    }

                    salesOrder.Remark = remark;

                    salesOrder.Update(trans.Connection);

                    trans.Commit();

                    return salesOrder;
                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Sets a free-text customer name without changing CustomerId or repricing, so any linked
        /// customer stays as it was.
        /// </summary>
        public Model.db.SalesOrder SetCustomerName(Store store, User user, string deviceId, Model.db.SalesOrder salesOrder, string customerName)
        {
            using (var trans = _dbConn.BeginTransaction())
            {
                try
                {

                    if (salesOrder == null)
                    {
                        salesOrder = CreateSalesOrder(trans.Connection, store, user, deviceId);
                    }

                    salesOrder.CustomerName = customerName;

                    salesOrder.Update(trans.Connection);

                    trans.Commit();

                    return salesOrder;
                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Plain Update of the notes field, returning the same object.
        /// </summary>
        public Model.db.SalesOrder SetNotes(Model.db.SalesOrder salesOrder, string notes)
        {
            using (var trans = _dbConn.BeginTransaction())
            {
                try
                {

                    salesOrder.Notes = notes;

                    salesOrder.Update(trans.Connection);

                    trans.Commit();

                    return salesOrder;
                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Keeps the order's Extra JSON except for CollectionInfo: the stored JSON is read into a
        /// SalesOrderExtra, that one property is replaced, and the whole object is serialized back
        /// into Extra.
        /// </summary>
        public Model.db.SalesOrder UpdateCollectionInfo(Model.db.SalesOrder salesOrder, Model.db.CollectionInfo collectionInfo)
        {
            using (var trans = _dbConn.BeginTransaction())
            {
                try
                {

                    Model.db.SalesOrderExtra soEx = null;

                    // A null or empty Extra starts from a new SalesOrderExtra, so the first call
                    // creates JSON holding the collection info and default values.
                    if (salesOrder.Extra != null && salesOrder.Extra.Length > 0)
                    {
                        soEx = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.db.SalesOrderExtra>(salesOrder.Extra);
                    } else
                    {
                        soEx = new Model.db.SalesOrderExtra();
                    }

                    soEx.CollectionInfo = collectionInfo;
                    salesOrder.Extra = Newtonsoft.Json.JsonConvert.SerializeObject(soEx);
                    salesOrder.Update(trans.Connection);

                    trans.Commit();

                    return salesOrder;
                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Overwrites every shipping and dropship field from the arguments, null values included,
        /// and stamps UpdatedAt. The shipping cost is left alone and no recalculation runs;
        /// UpdateShippingCost handles that.
        /// </summary>
        public Model.db.SalesOrder UpdateShippingInfo(Model.db.SalesOrder salesOrder, String shippingTo, String phone, String address, String postalCode,
            String countryId, String countryName, int stateId, String stateName, int cityID, String cityName, int subdistrictId
            , String subdistrictName, String dropshipSender, String dropshipStore, String dropshipPhone)
        {
            using (var trans = _dbConn.BeginTransaction())
            {
                try
                {
                    salesOrder.ShippingTo = shippingTo;
                    salesOrder.ShippingPhone = phone;
                    salesOrder.ShippingAddress = address;

                    salesOrder.ShippingPostalCode = postalCode;
                    salesOrder.ShippingCountryId = countryId;
                    salesOrder.ShippingCountryName = countryName;
                    salesOrder.ShippingStateId = stateId;
                    salesOrder.ShippingStateName = stateName;
                    salesOrder.ShippingCityId = cityID;

                    salesOrder.ShippingCityName = cityName;
                    salesOrder.ShippingSubdistrictId = subdistrictId;
                    salesOrder.ShippingSubdistrictName = subdistrictName;
                    salesOrder.DropshipSenderName = dropshipSender;
                    salesOrder.DropshipStoreName = dropshipStore;

                    salesOrder.DropshipContactPhone = dropshipPhone;
                    salesOrder.UpdatedAt = DateTime.Now;                                                          

                    salesOrder.Update(trans.Connection);                    

                    trans.Commit();

                    return salesOrder;
                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Stores the courier, service type and cost, then recalculates so the totals are rebuilt
        /// with the new shipping cost in place, and reloads.
        /// </summary>
        public Model.db.SalesOrder UpdateShippingCost(Store store, Model.db.SalesOrder salesOrder, string shippingCourierId, string shippingServiceType, decimal shippingCost)
        {
            using (var trans = _dbConn.BeginTransaction())
            {
                try
                {

                    salesOrder.ShippingCourierId = shippingCourierId;
                    salesOrder.ShippingServiceType = shippingServiceType;
                    salesOrder.ShippingCost = shippingCost;

                    salesOrder = this.RecalculateSalesOrder(trans.Connection, store, salesOrder);
                    
                    trans.Commit();

                    salesOrder = GetSalesOrderById(salesOrder.Id, true, false);

                    return salesOrder;
                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Stores a passed-in order with its items, add-ons and combo products when its id is not
        /// yet in the database, applies the store's charge and tax rules, sets status D, reprices
        /// it and stamps PostedAt. When the order already exists nothing is written and the stored
        /// copy is returned, so repeated calls with the same order do not duplicate it.
        /// </summary>
        public Model.db.SalesOrder SaveSalesOrderFromLocal(Store store, User user, string deviceId, Model.db.SalesOrder salesOrder)
        {
            using (var trans = _dbConn.BeginTransaction())
            {
                try
                {
                    if (!salesOrder.ExistsInDb(trans.Connection))
                    {
                        // The header is saved before the items, and each item before its add-ons
                        // and combo products, so parent rows exist before child rows point at
                        // them.
                        salesOrder.Save(trans.Connection);

                        foreach (var orderItem in salesOrder.OrderItems)
                        {
                            orderItem.Save(trans.Connection);

                            if (orderItem.OrderItemAddons != null)
                            {
                                foreach (var addOn in orderItem.OrderItemAddons)
                                {
                                    addOn.Save(trans.Connection);
                                }
                            }

                            if (orderItem.OrderItemProducts != null)
                            {
                                foreach (var comboProduct in orderItem.OrderItemProducts)
                                {
                                    comboProduct.Save(trans.Connection);
                                }
                            }                            
                        }

                        // Rates start from the store defaults for every remark, null included,
                        // unlike SetInAway, which leaves rates alone for unmatched remarks.
                        // Take-away then clears the service charge when the store flag says so.
                        salesOrder.ServiceChargeRate = store.ServiceChargeRate;
                        if(salesOrder.Remark != null && salesOrder.Remark.Equals("TAKE-AWAY") && store.TakeAwayNoServiceCharge)
                        {
                            salesOrder.ServiceChargeRate = 0;
                        }

                        
                        // With tax-inclusive prices, TaxRate keeps whatever value the incoming
                        // order carried.
                        if (!store.PriceTaxIncluded)
                        {
                            salesOrder.TaxRate = store.TaxRate;
                        }


                        if (salesOrder.Remark != null && salesOrder.Remark.Equals("TAKE-AWAY") && store.TakeAwayNoTax)
                        {
                            salesOrder.TaxRate = 0;
                        }

                        if (salesOrder.Remark != null)
                        {
                            // Delivery remarks override the defaults above in both directions; for
                            // example, FoodDeliveryWithServiceCharge false gives a service charge
                            // rate of 0 even though the store default was just applied.
                            if (salesOrder.Remark.Equals("GOFOOD") || salesOrder.Remark.Equals("GRABFOOD") || salesOrder.Remark.Equals("SHOPEEFOOD")
                                || salesOrder.Remark.Equals("TRAVELOKA-EATS"))
                            {
                                if (Store.FoodDeliveryWithServiceCharge)
                                {
                                    salesOrder.ServiceChargeRate = store.ServiceChargeRate;
                                }
                                else
                                {
                                    salesOrder.ServiceChargeRate = 0;
                                }

                                if (Store.FoodDeliveryWithTax && !store.PriceTaxIncluded)
                                {
                                    salesOrder.TaxRate = store.TaxRate;
                                }
                                else
                                {
                                    salesOrder.TaxRate = 0;
                                }
                            }
                        }

                        salesOrder.Status = "D";

                        salesOrder = this.RecalculateCustomerPrice(trans.Connection, salesOrder, false);
                        salesOrder = this.RecalculateItemPromoPrice(trans.Connection, store, salesOrder);
                        salesOrder = this.RecalculatePromos(trans.Connection, store, deviceId, salesOrder);
                        salesOrder = this.RecalculateSalesOrder(trans.Connection, store, salesOrder);

                        // PostedAt is set on the object and then written through the
                        // SalesOrderExtensions.PostedAt helper on the transaction's connection.
                        salesOrder.PostedAt = DateTime.Now;
                        Model.db.SalesOrderExtensions.PostedAt(salesOrder, trans.Connection);
                                                                        
                        // The commit sits inside the branch; for an order that already exists, the
                        // transaction ends with no writes made.
                        trans.Commit();
                    }

                    // Reloaded in both cases, so the caller always receives the stored version.
                    salesOrder = GetSalesOrderById(salesOrder.Id, true, false);

                    return salesOrder;
                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
        }
    }
}
