/*
 * Writes synced catalogue, stock and layout data and local settings to the SQLite database through
 * the shared connection `_dbConn`, and creates new draft sales orders. Each write method opens its
 * own transaction on that connection and saves every row through `transaction.Connection`, so a
 * method's changes commit together or not at all. The sync methods save their rows first and then
 * record the caller's `lastSync` string on the store. On failure they roll back and rethrow, which
 * leaves the stored sync time unchanged. The settings methods either return null or swallow the
 * failure instead.
 */
using MelbeZa.Helper;
using MelbeZa.Model;
using MelbeZa.Model.db;
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace MelbeZa.Data
{
    public partial class DataAccess
    {
        #region SaveProductCombos

        /// <summary>
        /// Inserts each combo that is not yet in the database and updates the rest. After that it
        /// stamps the store's combo sync time. An empty list still advances the sync time. If no
        /// store info is found for `storeId`, the rows are saved but no sync time is recorded.
        /// </summary>
        public void SaveProductCombos(long storeId, List<ProductCombo> productCombos, string lastSync)
        {
            using (var transaction = _dbConn.BeginTransaction())
            {
                try
                {
                    foreach (var productCombo in productCombos)
                    {
                        if (!productCombo.ExistsInDb(transaction.Connection))
                            productCombo.Save(transaction.Connection);
                        else
                            productCombo.Update(transaction.Connection);
                    }

                    // The sync time is written inside the same transaction as the rows. A failure
                    // on any row therefore also leaves the previous sync time in place.
                    var storeInfo = GetStoreInfo(storeId);
                    if (storeInfo != null)
                    {
                        storeInfo.ProductComboSyncTime = lastSync;
                        storeInfo.UpdateProductComboSyncTime(transaction.Connection);
                    }
                    transaction.Commit();
                }
                catch
                {
                    transaction.Rollback();
                    // The exception is rethrown after rollback so the caller knows the sync did
                    // not happen.
                    throw;
                }
            }
        }

        #endregion

        #region SaveProductStocks

        /// <summary>
        /// Only hold and stock quantities are copied from each DTO onto the matching product. Other
        /// product fields are left as they were.
        /// </summary>
        public void SaveProductStocks(long storeId, List<StockSyncDTO> stockSyncDTOs, string lastSync)
        {
            using (var transaction = _dbConn.BeginTransaction())
            {
                try
                {
                    foreach (var stockSync in stockSyncDTOs)
                    {
                        var product = GetProductById(stockSync.Id);
                        // A DTO whose Id matches no local product is skipped silently. The stock
                        // sync time still advances, so that entry is not retried by this method.
                        if (product != null)
                        {
                            product.HoldQty = stockSync.HoldQty;
                            product.StockQty = stockSync.StockQty;
                            product.UpdateStockQty(transaction.Connection);
                        }
                    }

                    var storeInfo = GetStoreInfo(storeId);
                    if (storeInfo != null)
                    {
                        storeInfo.ProductStockSyncTime = lastSync;
                        storeInfo.UpdateProductStockSyncTime(transaction.Connection);
                    }
                    transaction.Commit();
                }
                catch
                {
                    transaction.Rollback();
                    throw;
                }
            }
        }

        #endregion

        #region SaveProductVariantStocks

        /// <summary>
        /// Works the same way as `SaveProductStocks`, but against product variants and the variant
        /// stock sync time.
        /// </summary>
        public void SaveProductVariantStocks(long storeId, List<StockSyncDTO> stockSyncDTOs, string lastSync)
        {
            using (var transaction = _dbConn.BeginTransaction())
            {
                try
                {
                    foreach (var stockSync in stockSyncDTOs)
                    {
                        var productVariant = GetProductVariantById(stockSync.Id);
                        if (productVariant != null)
                        {
                            productVariant.HoldQty = stockSync.HoldQty;
                            productVariant.StockQty = stockSync.StockQty;
                            productVariant.UpdateStockQty(transaction.Connection);
                        }
                    }

                    var storeInfo = GetStoreInfo(storeId);
                    if (storeInfo != null)
                    {
                        storeInfo.ProductVariantStockSyncTime = lastSync;
                        storeInfo.UpdateProductVariantStockSyncTime(transaction.Connection);
                    }
                    transaction.Commit();
                }
                catch
                {
                    transaction.Rollback();
                    throw;
                }
            }
        }

        #endregion

        #region SaveRestoLayouts

        /// <summary>
        /// Upserts each layout and its items. Then it deactivates any currently active item of that
        /// layout whose name no longer appears in the incoming list. Items are not deleted.
        /// </summary>
        public void SaveRestoLayouts(long storeId, List<RestoLayout> restoLayouts, string lastSync)
        {
            using (var transaction = _dbConn.BeginTransaction())
            {
                try
                {
                    foreach (var restoLayout in restoLayouts)
                    {
                        if (!restoLayout.ExistsInDb(transaction.Connection))
                            restoLayout.Save(transaction.Connection);
                        else
                            restoLayout.Update(transaction.Connection);

                        foreach (var item in restoLayout.Items)
                        {
                            if (!item.ExistsInDb(transaction.Connection))
                                item.Save(transaction.Connection);
                            else
                                item.Update(transaction.Connection);
                        }

                        // This runs after the incoming items are saved, so the list also contains
                        // those items. They match by name below and stay active.
                        var currItems = GetActiveRestoLayoutItems(restoLayout.Id);
                        if (currItems != null && currItems.Count > 0)
                        {
                            foreach (var currItem in currItems)
                            {
                                var exists = false;
                                // Matching is by Name, not by Id. For example, if A, B and C are
                                // active and the incoming items are A and C, only B is set
                                // inactive. If two items share a name, any one match keeps the
                                // current item.
                                foreach (var item in restoLayout.Items)
                                {
                                    if (currItem.Name == item.Name)
                                    {
                                        exists = true;
                                        break;
                                    }
                                }
                                // An inactive item whose name returns later is handled by the
                                // upsert above, based on what `ExistsInDb` reports.
                                if (!exists)
                                {
                                    currItem.Active = false;
                                    currItem.Update(transaction.Connection);
                                }
                            }
                        }
                    }

                    var storeInfo = GetStoreInfo(storeId);
                    if (storeInfo != null)
                    {
                        storeInfo.RestoLayoutSyncTime = lastSync;
                        storeInfo.UpdateRestoLayoutSyncTime(transaction.Connection);
                    }
                    transaction.Commit();
                }
                catch
                {
                    transaction.Rollback();
                    throw;
                }
            }
        }

        #endregion

        /// <summary>
        /// Upserts the customer in its own transaction. On any failure it rolls back and returns
        /// null instead of throwing, so callers must check for null.
        /// </summary>
        public Customer SaveCustomer(Customer customer)
        {
            using (var transaction = _dbConn.BeginTransaction())
            {
                try
                {
                    if (!customer.ExistsInDb(transaction.Connection))
                        customer.Save(transaction.Connection);
                    else
                        customer.Update(transaction.Connection);
                    transaction.Commit();
                    return customer;
                }
                catch
                {
                    transaction.Rollback();
                    return null;
                }
            }
        }

        /// <summary>
        /// Stores `comParams` in the EDC field of the payment mode's JSON extra. The value is
        /// written back as one serialized string.
        /// </summary>
        public PaymentMode SavePaymentModeExtra(PaymentMode paymentMode, string comParams)
        {
            using (var transaction = _dbConn.BeginTransaction())
            {
                try
                {
                    PaymentModeExtra extra = null;
                    // The existing JSON is deserialized first so that fields other than EDC
                    // survive the round trip. Malformed JSON throws, which rolls back and returns
                    // null.
                    if (paymentMode.Extra != null && paymentMode.Extra != "")
                        extra = Newtonsoft.Json.JsonConvert.DeserializeObject<PaymentModeExtra>(paymentMode.Extra);
                    else
                        extra = new PaymentModeExtra();

                    extra.EDC = comParams;

                    paymentMode.Extra = Newtonsoft.Json.JsonConvert.SerializeObject(extra);
                    paymentMode.UpdateExtra(transaction.Connection);

                    transaction.Commit();
                    return paymentMode;
                }
                catch
                {
                    transaction.Rollback();
                    return null;
                }
            }
        }


        /// <summary>
        /// On insert, the id returned by `Save` is copied onto the object. The returned setting
        /// therefore carries its new Id. On update, Id is left unchanged.
        /// </summary>
        public PrinterSetting SavePrinterSetting(PrinterSetting printerSetting)
        {
            using (var transaction = _dbConn.BeginTransaction())
            {
                try
                {
                    if (!printerSetting.ExistsInDb(transaction.Connection))
                    {
                        var id = printerSetting.Save(transaction.Connection);
                        printerSetting.Id = id;
                    }
                    else
                        printerSetting.Update(transaction.Connection);
                    transaction.Commit();
                    return printerSetting;
                }
                catch
                {
                    transaction.Rollback();
                    return null;
                }
            }
        }

        /// <summary>
        /// Advances the printer's queue sequence by one and stamps today's date. Both values go
        /// into the printer setting's JSON extra. Failures are rolled back and swallowed, so the
        /// caller gets no sign that the sequence did not advance.
        /// </summary>
        public void SavePrinterSettingExtraQueue(PrinterSetting printerSetting)
        {
            using (var transaction = _dbConn.BeginTransaction())
            {
                try
                {
                    // The current sequence is read before the extra is rebuilt. The new value is
                    // always that number plus one.
                    var currQueueSeq = GetPrinterSettingExtraQueuSeq(printerSetting);

                    PrinterSettingExtra extra = null;
                    // As in SavePaymentModeExtra, a null or empty string is treated as no extra.
                    if (printerSetting.Extra != null && printerSetting.Extra != "")
                        extra = Newtonsoft.Json.JsonConvert.DeserializeObject<PrinterSettingExtra>(printerSetting.Extra);
                    else
                        extra = new PrinterSettingExtra();

                    // The date uses the local date as yyyyMMdd text. It is written on every call,
                    // whatever date was stored before.
                    extra.QueueDate = DateTime.Today.ToString("yyyyMMdd");
                    // For example, if the current sequence is 4, the saved QueueSeq is 5.
                    extra.QueueSeq = currQueueSeq + 1;

                    printerSetting.Extra = Newtonsoft.Json.JsonConvert.SerializeObject(extra);
                    printerSetting.UpdateExtra(transaction.Connection);
                    transaction.Commit();
                }
                catch
                {
                    transaction.Rollback();
                }
            }
        }

        /// <summary>
        /// Deletes the setting in a transaction. Any failure is rolled back and hidden from the
        /// caller.
        /// </summary>
        public void DeletePrinterSetting(PrinterSetting printerSetting)
        {
            using (var transaction = _dbConn.BeginTransaction())
            {
                try
                {
                    printerSetting.Delete(transaction.Connection);
                    transaction.Commit();
                }
                catch
                {
                    transaction.Rollback();
                }
            }
        }

        #region CreateSalesOrder
        /// <summary>
        /// Uses the shared connection directly and opens no transaction of its own.
        /// </summary>
        public SalesOrder CreateSalesOrder(Store store, User user, string deviceId)
        {
            return CreateSalesOrder(_dbConn, store, user, deviceId);
        }

        private SalesOrder CreateSalesOrder(SQLiteConnection conn, Store store, User user, string deviceId)
        {
            // A new order gets a fresh GUID string as its Id. It starts with one guest, is served
            // by the given user, and takes its currency from the store. Its status is "D".
            var so = new SalesOrder
            {
                Id = Guid.NewGuid().ToString(),
                StoreId = store.Id,
                Station = Utility.GetStation(deviceId),
                OrderDate = DateTime.Today,
                OrderTime = DateTime.Now,
                TotalGuest = 1,
                ServeById = user.Id,
                ServeByName = user.Name,
                CurrencyId = store.CurrencyId,
                CurrencySymbol = store.CurrencySymbol,
                Status = "D"
            };
            // Tax rate is copied only when the store's prices exclude tax. Otherwise TaxRate keeps
            // whatever default `SalesOrder` gives it.
            if (!store.PriceTaxIncluded)
                so.TaxRate = store.TaxRate;

            so.ServiceChargeRate = store.ServiceChargeRate;

            // The DINE-IN remark is set only for stores in resto mode that have not disabled
            // dine-in.
            if (store.RestoMode && !store.DisableDineIn)
                so.Remark = "DINE-IN";

            so.Save(conn);

            // The item and payment collections are set after `Save`. The returned order therefore
            // has empty lists ready to fill.
            so.OrderItems = new List<SalesOrderItem>();
            so.CreditPayments = new List<CreditPayment>();
            return so;
        }
        #endregion
    }
}
