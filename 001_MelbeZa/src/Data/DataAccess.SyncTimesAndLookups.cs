/*
 * Records income/expense cash entries and reads store lookups through the SQLite connection held
 * in _dbConn. AddInExTrans builds one record, optionally stores extra data as JSON, links it to a
 * shift balance, then writes both rows in one transaction that rolls back and rethrows on any
 * failure. The sync-time getters each load one StoreInfo row through GetStoreInfo and return a
 * single timestamp string, or "" when the row or value is null. The other methods are Dapper
 * queries filtered by store id: count checks that return booleans, and lists ordered for display,
 * with inventory lists paged by row.
 */
using Dapper;
using Newtonsoft.Json;
using MelbeZa.Helper;
using MelbeZa.Model;
using MelbeZa.Model.db;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;

namespace MelbeZa.Data
{
    public partial class DataAccess
    {
        /// <summary>
        /// Passing oldinex_ reuses its Id, TransDate and TransTime, so the record lines up with the
        /// existing row. Without it, a new GUID, today's date and the current time are used. The
        /// returned object is the in-memory record that was written.
        /// </summary>
        public InExTrans AddInExTrans(Store store, User user, string deviceId, ShiftBalance shiftBalance, InExTransType transType, decimal amount, string notes, InExTrans oldinex_ = null, string franchisetype_ = null, List<FileUploadDTO> attachment_ = null)
        {
            // Every write below goes through trans.Connection, so the shift balance and the record
            // commit or roll back together.
            using (SQLiteTransaction trans = _dbConn.BeginTransaction())
            {
                try
                {
                    #region InExTrans Save/Update

                    // Station comes from deviceId through Utility.GetStation. Cashier, type and
                    // currency values are copied onto the record rather than only referenced by
                    // id.
                    InExTrans inExTrans = new InExTrans
                    {
                        Id = oldinex_?.Id ?? Guid.NewGuid().ToString(),
                        StoreId = store.Id,
                        Station = Utility.GetStation(deviceId),
                        CashierId = user.Id,
                        CashierName = user.Name,
                        TransDate = oldinex_?.TransDate ?? DateTime.Today,
                        TransTime = oldinex_?.TransTime ?? DateTime.Now,
                        TransTypeId = transType.Id,
                        TransTypeType = transType.Type,
                        TransTypeName = transType.Name,
                        CurrencyId = store.CurrencyId,
                        CurrencySymbol = store.CurrencySymbol,
                        Amount = amount,
                        Notes = notes,
                        
                    };

                    // An empty attachment list counts as no attachment, so it cannot create Extra
                    // on its own.
                    bool hasAttachment = attachment_ != null && attachment_.Count > 0;
                    // Extra is set only when a franchise type is given or there is at least one
                    // attachment. For example, a null franchisetype_ with a zero-item list leaves
                    // Extra unassigned.
                    if (franchisetype_ != null || hasAttachment)
                    {
                        InExTransExtra extra = new InExTransExtra
                        {
                            FranchisorBudgetingTypeId = franchisetype_,
                            Attachment = hasAttachment ? attachment_ : null
                        }
                        ;
                        // Extra is stored as JSON text, so readers must deserialize it back into
                        // InExTransExtra.
                        inExTrans.Extra = JsonConvert.SerializeObject(extra);
                    }


                    // The existence check runs before any write. It decides between update and
                    // insert, and whether the shift's cash totals are recomputed.
                    bool inextransExist = inExTrans.ExistsInDb(trans.Connection);

                    #endregion

                    #region ShiftBalance Save/Update

                    // With a null shiftBalance, the record is saved with no shift link and no
                    // totals change.
                    if (shiftBalance != null)
                    {
                        inExTrans.ShiftBalanceId = shiftBalance.Id;
                        inExTrans.HasShiftBalance = true;
                        // The record joins the in-memory list before recalculation, so the new
                        // pay-in or pay-out total includes its amount.
                        shiftBalance.InexTransactionsList.Add(inExTrans);

                        // do not update cash pay in out when editing inex record
                        if (!inextransExist)
                        {
                            // Only the exact, case-sensitive type "I" recalculates pay-in; every
                            // other type value recalculates pay-out.
                            if (inExTrans.TransTypeType.Equals("I"))
                            {
                                shiftBalance.CalculatCashPayInAmount();
                            }
                            else
                            {
                                shiftBalance.CalculatCashPayOutAmount();
                            }
                        }

                        // The shift balance row is written before the record row, but both stay
                        // inside the same transaction.
                        shiftBalance.UpdatedAt = DateTime.Now;
                        shiftBalance.Update(trans.Connection);
                    }

                    #endregion

                    // Save or Update inextran
                    if (inextransExist)
                    {
                        // UpdatedAt is set only on the edit path; a new record is inserted without
                        // it being assigned here.
                        inExTrans.UpdatedAt = DateTime.Now;
                        inExTrans.Update(trans.Connection);
                    }
                    else
                    {
                        inExTrans.Save(trans.Connection);
                    }

                    // Commit happens only after both writes have succeeded.
                    trans.Commit();

                    return inExTrans;
                }
                catch
                {
                    // Rollback undoes the database writes only. The record added to
                    // shiftBalance.InexTransactionsList and any recalculated totals stay in
                    // memory. The original exception reaches the caller.
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// FirstOrDefault returns null when no StoreInfo row has this id.
        /// </summary>
        public StoreInfo GetStoreInfo(long id)
        {
            return _dbConn.Query<StoreInfo>("SELECT * FROM StoreInfo WHERE Id = @Id", new { Id = id }).FirstOrDefault();
        }
        /// <summary>
        /// Returns every StoreInfo row, with no store filter.
        /// </summary>
        public List<StoreInfo> GetStoreInfos()
        {
            return _dbConn.Query<StoreInfo>("SELECT * FROM StoreInfo").ToList();
        }

        /// <summary>
        /// Each sync-time getter runs its own StoreInfo query. A missing row and a null value both
        /// give "", so a caller cannot tell them apart. Reading several sync times this way costs
        /// one query per getter.
        /// </summary>
        public string GetCountrySyncTime(long id)
        {
            var storeInfo = GetStoreInfo(id);
            if (storeInfo == null || storeInfo.CountrySyncTime == null) { return ""; }

            return storeInfo.CountrySyncTime;
        }
        public string GetStateSyncTime(long id)
        {
            var storeInfo = GetStoreInfo(id);
            if (storeInfo == null || storeInfo.StateSyncTime == null) { return ""; }

            return storeInfo.StateSyncTime;
        }
        public string GetCitySyncTime(long id)
        {
            var storeInfo = GetStoreInfo(id);
            if (storeInfo == null || storeInfo.CitySyncTime == null) { return ""; }

            return storeInfo.CitySyncTime;
        }
        public string GetSubdistrictSyncTime(long id)
        {
            var storeInfo = GetStoreInfo(id);
            if (storeInfo == null || storeInfo.SubdistrictSyncTime == null) { return ""; }

            return storeInfo.SubdistrictSyncTime;
        }
        public string GetPaymentModeSyncTime(long id)
        {
            var storeInfo = GetStoreInfo(id);
            if (storeInfo == null || storeInfo.PaymentModeSyncTime == null) { return ""; }

            return storeInfo.PaymentModeSyncTime;
        }
        public string GetInExTransTypeSyncTime(long id)
        {
            var storeInfo = GetStoreInfo(id);
            // This reads the InexTransTypeSyncTime property, spelled differently from the method
            // name.
            if (storeInfo == null || storeInfo.InexTransTypeSyncTime == null) { return ""; }

            return storeInfo.InexTransTypeSyncTime;
        }
        public string GetDiscountVoucherSyncTime(long id)
        {
            var storeInfo = GetStoreInfo(id);
            if (storeInfo == null || storeInfo.DiscountVoucherSyncTime == null) { return ""; }

            return storeInfo.DiscountVoucherSyncTime;
        } 
        /// <summary>
        /// Same pattern as the getters above: "" when the store row or its customer-type sync time
        /// is missing.
        /// </summary>
        public string GetCustomerTypeSyncTime(long id)
        {
            var storeInfo = GetStoreInfo(id);
            if (storeInfo == null || storeInfo.CustomerTypeSyncTime == null) { return ""; }

            return storeInfo.CustomerTypeSyncTime;
        }
        public string GetCustomerSyncTime(long id)
        {
            var storeInfo = GetStoreInfo(id);
            if (storeInfo == null || storeInfo.CustomerSyncTime == null) { return ""; }

            return storeInfo.CustomerSyncTime;
        }
        public string GetProductGroupSyncTime(long id)
        {
            var storeInfo = GetStoreInfo(id);
            if (storeInfo == null || storeInfo.ProductGroupSyncTime == null) { return ""; }

            return storeInfo.ProductGroupSyncTime;
        }
        public string GetProductSyncTime(long id)
        {
            var storeInfo = GetStoreInfo(id);
            if (storeInfo == null || storeInfo.ProductSyncTime == null) { return ""; }

            return storeInfo.ProductSyncTime;
        }
        public string GetProductComboSyncTime(long id)
        {
            var storeInfo = GetStoreInfo(id);
            if (storeInfo == null || storeInfo.ProductComboSyncTime == null) { return ""; }

            return storeInfo.ProductComboSyncTime;
        }
        public string GetProductStockSyncTime(long id)
        {
            var storeInfo = GetStoreInfo(id);
            if (storeInfo == null || storeInfo.ProductStockSyncTime == null) { return ""; }

            return storeInfo.ProductStockSyncTime;
        }
        public string GetProductVariantStockSyncTime(long id)
        {
            var storeInfo = GetStoreInfo(id);
            if (storeInfo == null || storeInfo.ProductVariantStockSyncTime == null) { return ""; }

            return storeInfo.ProductVariantStockSyncTime;
        }
        /// <summary>
        /// Last of the sync-time getters, and it follows the same null-to-"" rule.
        /// </summary>
        public string GetRestoLayoutSyncTime(long id)
        {
            var storeInfo = GetStoreInfo(id);
            if (storeInfo == null || storeInfo.RestoLayoutSyncTime == null) { return ""; }

            return storeInfo.RestoLayoutSyncTime;
        }

        /// <summary>
        /// COUNT(1) always yields exactly one row, so First() is safe. The dynamic Count is cast to
        /// int and compared with zero.
        /// </summary>
        public bool HasProduct(long storeId)
        {
            return (int)_dbConn.Query("SELECT COUNT(1) as 'Count' FROM Product WHERE StoreId = @StoreId", new { StoreId = storeId }).First().Count > 0;
        }

        public bool HasActiveProductPopular(long storeId)
        {
            // A product must be both popular and active; the Deleted flag is not checked here.
            return (int)_dbConn.Query("SELECT COUNT(1) as 'Count' FROM Product WHERE StoreId = @StoreId AND IsPopular = @IsPopular AND Active = @Active", new { StoreId = storeId, IsPopular = true, Active = true }).First().Count > 0;
        }

        public bool HasActiveProductCombo(long storeId)
        {
            return (int)_dbConn.Query("SELECT COUNT(1) as 'Count' FROM ProductCombo WHERE StoreId = @StoreId AND Active = @Active", new { StoreId = storeId, Active = true }).First().Count > 0;
        }

        public bool HasProductTrackInventory(long storeId)
        {
            // Unlike the popular check, this one excludes deleted products and uses literal 1 and
            // 0 instead of parameters.
            return (int)_dbConn.Query("SELECT COUNT(1) as 'Count' FROM Product WHERE StoreId = @StoreId AND TrackInventory = 1 AND Deleted = 0", new { StoreId = storeId }).First().Count > 0;
        }

        public bool IsCustomItemExist(long storeId, string name)
        {
            // Matches the whole name exactly within one store, not as a substring.
            return (int)_dbConn.Query("SELECT COUNT(1) as 'Count' FROM CustomItem WHERE StoreId = @StoreId AND Name = @Name", new { StoreId = storeId, Name = name }).First().Count > 0;
        }

        public List<ProductGroup> GetActiveRootProductGroups(long storeId)
        {
            // ParentId = 0 marks top-level groups. Results follow ViewOrder for display.
            return _dbConn.Query<ProductGroup>("SELECT * FROM ProductGroup WHERE StoreId = @StoreId AND ParentId = 0 AND Active = @Active Order By ViewOrder", new { StoreId = storeId, Active = true }).AsList();
        }

        public List<ProductGroup> GetActiveProductGroupsByParent(long storeId, long parentId)
        {
            // Returns only direct children of parentId; deeper descendants need further calls.
            return _dbConn.Query<ProductGroup>("SELECT * FROM ProductGroup WHERE StoreId = @StoreId AND ParentId = @ParentId AND Active = @Active Order By ViewOrder", new { StoreId = storeId, ParentId = parentId, Active = true }).AsList();
        }

        public List<DiscountVoucher> GetActiveDiscountVouchers(long storeId)
        {
            // A voucher is listed when today falls in its window and it is flagged for the POS.
            // For example, one active since yesterday and expiring today is included. One expiring
            // yesterday is included only if NoExpiry is set.
            return _dbConn.Query<DiscountVoucher>("SELECT * FROM DiscountVoucher WHERE StoreId = @StoreId AND ActiveDate <= @ActiveDate AND (ExpiryDate >= @ExpiryDate OR NoExpiry = @NoExpiry) AND ShowInPOS = @ShowInPOS AND Active = @Active Order By Title", new { StoreId = storeId, ActiveDate = DateTime.Today, ExpiryDate = DateTime.Today, NoExpiry = true, ShowInPOS = true, Active = true }).AsList();
        }

        public List<DiscountVoucher> GetActiveDiscountVoucherPromos(long storeId)
        {
            // Uses the same date window but limits results to four listed codes and ignores
            // ShowInPOS. Within each code, the highest rate and then the highest amount come
            // first.
            return _dbConn.Query<DiscountVoucher>("SELECT * FROM DiscountVoucher WHERE StoreId = @StoreId AND ActiveDate <= @ActiveDate AND (ExpiryDate >= @ExpiryDate OR NoExpiry = @NoExpiry) AND (Code = 'BX' OR Code = 'DQ' OR Code = 'DA' OR Code = 'FI') AND Active = @Active Order By Code ASC, DiscountRate DESC, DiscountAmount DESC", new { StoreId = storeId, ActiveDate = DateTime.Today, ExpiryDate = DateTime.Today, NoExpiry = true, Active = true }).AsList();
        }

        public List<DiscountVoucher> GetActiveDiscountVoucherPromosForItems(long storeId)
        {
            // Drops the 'FI' code and sorts rates and amounts ascending, the reverse of the promo
            // list above.
            return _dbConn.Query<DiscountVoucher>("SELECT * FROM DiscountVoucher WHERE StoreId = @StoreId AND ActiveDate <= @ActiveDate AND (ExpiryDate >= @ExpiryDate OR NoExpiry = @NoExpiry) AND (Code = 'BX' OR Code = 'DQ' OR Code = 'DA') AND Active = @Active Order By Code ASC, DiscountRate ASC, DiscountAmount ASC", new { StoreId = storeId, ActiveDate = DateTime.Today, ExpiryDate = DateTime.Today, NoExpiry = true, Active = true }).AsList();
        }

        public List<PaymentMode> GetActivePaymentModes(long storeId)
        {
            // StoreId 0 rows are shared by all stores, so they appear alongside this store's own
            // modes.
            return _dbConn.Query<PaymentMode>("SELECT * FROM PaymentMode WHERE (StoreId = 0 OR StoreId = @StoreId) AND Active = @Active Order By ViewOrder", new { StoreId = storeId, Active = true }).AsList();
        }

        public List<PaymentMode> GetActiveCashCardPaymentModes(long storeId)
        {
            // Limits shared and store modes to the four listed PaymentTypeId codes.
            return _dbConn.Query<PaymentMode>("SELECT * FROM PaymentMode WHERE (StoreId = 0 OR StoreId = @StoreId) AND PaymentTypeId IN ('CS', 'CQ', 'CC', 'DB') AND Active = @Active Order By ViewOrder", new { StoreId = storeId, Active = true }).AsList();
        }

        public List<PaymentMode> GetActiveCardPaymentModes(long storeId)
        {
            // A narrower set: only two of the four codes used in the query above.
            return _dbConn.Query<PaymentMode>("SELECT * FROM PaymentMode WHERE (StoreId = 0 OR StoreId = @StoreId) AND PaymentTypeId IN ('CC', 'DB') AND Active = @Active Order By ViewOrder", new { StoreId = storeId, Active = true }).AsList();
        }

        public List<PaymentMode> GetActiveNonCashPaymentModes(long storeId)
        {
            // Unlike the other payment queries, this one skips shared StoreId 0 rows and keeps
            // only rows with a positive Id.
            return _dbConn.Query<PaymentMode>("SELECT * FROM PaymentMode WHERE StoreId = @StoreId AND Id > 0 AND Active = @Active Order By ViewOrder", new { StoreId = storeId, Active = true }).AsList();
        }

        public List<InventoryDTO> GetInventories(long storeId, string search, int limit, int offset)
        {
            // A null or empty search takes the unfiltered branch, so "" lists all tracked
            // products.
            if (search == null || search.Length == 0)
            {
                // The left join gives one row per active variant for products with variants, and
                // one row with null variant columns for products without them. LIMIT @Offset,
                // @Limit is SQLite's offset-first form and pages joined rows, not products. For
                // example, offset 20 and limit 10 return rows 21 to 30.
                return _dbConn.Query<InventoryDTO>("SELECT p.Id as ProductId, p.Name as ProductName, p.Sku as ProductSku, p.SellPrice as ProductSellPrice, p.PhotoUrl as ProductPhotoUrl, p.StockQty as ProductStockQty, p.HoldQty as ProductHoldQty, p.HasVariant, p.TrackInventory, p.LowStockAlert, v.Id as VariantId, v.Name as VariantName, v.Sku as VariantSku, v.SellPrice as VariantSellPrice, v.PhotoUrl as VariantPhotoUrl, v.StockQty as VariantStockQty, v.HoldQty as VariantHoldQty FROM Product p LEFT OUTER JOIN ProductVariant v ON p.Id = v.ProductId WHERE p.StoreId = @StoreId AND p.TrackInventory = 1 AND p.Deleted = 0 AND (p.HasVariant = 0 OR (v.Active = 1 AND p.HasVariant = 1)) Order By p.Name, v.ViewOrder LIMIT @Offset, @Limit", new
                {
                    StoreId = storeId,
                    Limit = limit,
                    Offset = offset
                }).AsList();
            }
            else
            {
                // Name matches as a substring through LIKE, so % and _ typed in search act as
                // wildcards; SKUs must match exactly. The filter applies per joined row, so a
                // product found only by one variant's SKU returns just that variant's row.
                return _dbConn.Query<InventoryDTO>("SELECT p.Id as ProductId, p.Name as ProductName, p.Sku as ProductSku, p.SellPrice as ProductSellPrice, p.PhotoUrl as ProductPhotoUrl, p.StockQty as ProductStockQty, p.HoldQty as ProductHoldQty, p.HasVariant, p.TrackInventory, p.LowStockAlert, v.Id as VariantId, v.Name as VariantName, v.Sku as VariantSku, v.SellPrice as VariantSellPrice, v.PhotoUrl as VariantPhotoUrl, v.StockQty as VariantStockQty, v.HoldQty as VariantHoldQty FROM Product p LEFT OUTER JOIN ProductVariant v ON p.Id = v.ProductId WHERE p.StoreId = @StoreId AND p.TrackInventory = 1 AND (p.Name LIKE @Search OR p.Sku = @Sku OR v.Sku = @Sku) AND p.Deleted = 0 AND (p.HasVariant = 0 OR (v.Active = 1 AND p.HasVariant = 1)) Order By p.Name, v.ViewOrder LIMIT @Offset, @Limit", new
                {
                    StoreId = storeId,
                    Search = "%" + search + "%",
                    Sku = search,
                    Limit = limit,
                    Offset = offset
                }).AsList();
            }
        }

        public List<InventoryDTO> GetInventoriesByGroup(long storeId, long productGroupId, int limit, int offset)
        {
            // Same row shape and paging as GetInventories, limited to one product group. Products
            // in child groups are not included.
            return _dbConn.Query<InventoryDTO>("SELECT p.Id as ProductId, p.Name as ProductName, p.Sku as ProductSku, p.SellPrice as ProductSellPrice, p.PhotoUrl as ProductPhotoUrl, p.StockQty as ProductStockQty, p.HoldQty as ProductHoldQty, p.HasVariant, p.TrackInventory, p.LowStockAlert, v.Id as VariantId, v.Name as VariantName, v.Sku as VariantSku, v.SellPrice as VariantSellPrice, v.PhotoUrl as VariantPhotoUrl, v.StockQty as VariantStockQty, v.HoldQty as VariantHoldQty FROM Product p LEFT OUTER JOIN ProductVariant v ON p.Id = v.ProductId WHERE p.StoreId = @StoreId AND p.TrackInventory = 1 AND p.ProductGroupId = @ProductGroupId AND p.Deleted = 0 AND (p.HasVariant = 0 OR (v.Active = 1 AND p.HasVariant = 1)) Order By p.Name, v.ViewOrder LIMIT @Offset, @Limit", new
            {
                StoreId = storeId,
                ProductGroupId = productGroupId,
                Limit = limit,
                Offset = offset
            }).AsList();
        }
    }
}
