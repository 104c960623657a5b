/*
 * Creates the local SQLite schema for a sales register: one private method sends a fixed series of
 * CREATE TABLE and CREATE INDEX statements, one at a time, through the `_dbConn` field. It covers
 * lookup tables (geography, customer types, customers, payment modes, vouchers, products, table
 * layouts, printers), locally written transactions (sales orders and returns with their items,
 * cash in/out, credit payments, shift balances) and an action log. Every statement uses IF NOT
 * EXISTS, so the method can run again on a database that already has these objects without error.
 * Each index statement comes after the table it covers, because SQLite rejects an index on a table
 * that does not exist yet.
 */
using System;
using System.Data.SQLite;
using System.Linq.Expressions;
using Dapper;

namespace MelbeZa.Data
{
    public partial class DataAccess
    {
        /// <summary>
        /// Runs the statements in order and returns nothing. IF NOT EXISTS only checks the object's
        /// name, so a table that already exists is left as it is. A column added to one of these
        /// definitions will not appear in databases that already hold the table. Nothing in this
        /// method opens a transaction. If one statement throws, the tables and indexes created
        /// before it stay in place, and the ones after it are not created.
        /// </summary>
        private void SetupDatabase()
        {
            // Holds per-store settings and counters in one row per store Id. The Id is declared
            // BIGINT rather than exactly INTEGER, so it is not SQLite's rowid alias and the caller
            // must supply it (NOT NULL rejects a missing one). The *SyncTime columns are plain
            // text of up to 50 characters, and SQLite does not enforce that length. The Last*No
            // counters and the on/off flags start at 0 (FALSE) when an insert leaves them out.
            _dbConn.ExecuteNonQuery(@"
                    CREATE TABLE IF NOT EXISTS [StoreInfo] (
                        [Id] BIGINT NOT NULL PRIMARY KEY,
                        [CustomerTypeSyncTime] VARCHAR(50),
                        [CustomerSyncTime] VARCHAR(50),                        
                        [PaymentModeSyncTime] VARCHAR(50),                        
                        [InexTransTypeSyncTime] VARCHAR(50),                        
                        [DiscountVoucherSyncTime] VARCHAR(50),                        
                        [ProductSyncTime] VARCHAR(50),                        
                        [ProductGroupSyncTime] VARCHAR(50),                        
                        [ProductComboSyncTime] VARCHAR(50),                        
                        [ProductStockSyncTime] VARCHAR(50),                        
                        [ProductVariantStockSyncTime] VARCHAR(50),                        
                        [RestoLayoutSyncTime] VARCHAR(50),                        
                        [CountrySyncTime] VARCHAR(50),                        
                        [StateSyncTime] VARCHAR(50),                        
                        [CitySyncTime] VARCHAR(50),                        
                        [SubdistrictSyncTime] VARCHAR(50),                        
                        [LastOrderNo] BIGINT NOT NULL DEFAULT 0,                        
                        [LastReturnNo] BIGINT NOT NULL DEFAULT 0,                        
                        [LastCashInNo] BIGINT NOT NULL DEFAULT 0,                        
                        [LastCashOutNo] BIGINT NOT NULL DEFAULT 0,                        
                        [WaiterMode] BOOLEAN NOT NULL DEFAULT FALSE,                        
                        [CustomerDisplayIP] VARCHAR(50),                        
                        [CustomerDisplayActivated] BOOLEAN NOT NULL DEFAULT FALSE,                        
                        [LocalServerIP] VARCHAR(50),                        
                        [LocalServerActivated] BOOLEAN NOT NULL DEFAULT FALSE,                        
                        [CreatedAt] TIMESTAMP DEFAULT CURRENT_TIMESTAMP
                    )");

            // Country is the top of the geography chain: State points to it through CountryId,
            // City to State through StateId, and Subdistrict to City through CityId. No foreign
            // key is declared anywhere in this chain. Deleting a parent row therefore leaves its
            // children in place, and a child can name a parent id that does not exist.
            _dbConn.ExecuteNonQuery(@"
                    CREATE TABLE IF NOT EXISTS [Country] (
                        [Id] VARCHAR(3) NOT NULL PRIMARY KEY,
                        [Name] VARCHAR(250) NOT NULL,
                        [ViewOrder] INT NOT NULL,
                        [Active] BOOLEAN NOT NULL,
                        [CreatedAt] TIMESTAMP DEFAULT CURRENT_TIMESTAMP
                    )");

            // State has an INT primary key that, like every other non-rowid key here, must be
            // given on insert. Its CountryId has the same VARCHAR(3) type as Country.Id.
            _dbConn.ExecuteNonQuery(@"
                    CREATE TABLE IF NOT EXISTS [State] (
                        [Id] INT NOT NULL PRIMARY KEY,
                        [CountryId] VARCHAR(3) NOT NULL,
                        [Name] VARCHAR(250) NOT NULL,
                        [ViewOrder] INT NOT NULL,
                        [Active] BOOLEAN NOT NULL,
                        [CreatedAt] TIMESTAMP DEFAULT CURRENT_TIMESTAMP
                    )");

            // This index lets queries filtered on CountryId find a country's states without
            // scanning the whole table. It has to run after the State table is created.
            _dbConn.ExecuteNonQuery(@"CREATE INDEX IF NOT EXISTS StateIdx ON State (CountryId)");


            // City has the same layout as State, except that the parent column is StateId and
            // holds an integer.
            _dbConn.ExecuteNonQuery(@"
                    CREATE TABLE IF NOT EXISTS [City] (
                        [Id] INT NOT NULL PRIMARY KEY,
                        [StateId] INT NOT NULL,
                        [Name] VARCHAR(250) NOT NULL,
                        [ViewOrder] INT NOT NULL,
                        [Active] BOOLEAN NOT NULL,
                        [CreatedAt] TIMESTAMP DEFAULT CURRENT_TIMESTAMP
                    )");

            // This index serves lookups of a state's cities by StateId.
            _dbConn.ExecuteNonQuery(@"CREATE INDEX IF NOT EXISTS CityIdx ON City (StateId)");

            // Subdistrict is the lowest level of the chain, and its rows point to City through
            // CityId.
            _dbConn.ExecuteNonQuery(@"
                    CREATE TABLE IF NOT EXISTS [Subdistrict] (
                        [Id] INT NOT NULL PRIMARY KEY,
                        [CityId] INT NOT NULL,
                        [Name] VARCHAR(250) NOT NULL,
                        [ViewOrder] INT NOT NULL,
                        [Active] BOOLEAN NOT NULL,
                        [CreatedAt] TIMESTAMP DEFAULT CURRENT_TIMESTAMP
                    )");

            // This index serves lookups of a city's subdistricts by CityId.
            _dbConn.ExecuteNonQuery(@"CREATE INDEX IF NOT EXISTS SubdistrictIdx ON Subdistrict (CityId)");

            // CustomerType is scoped per store through StoreId. Extra is free text whose format
            // this schema does not define.
            _dbConn.ExecuteNonQuery(@"
                    CREATE TABLE IF NOT EXISTS [CustomerType] (
                        [Id] BIGINT NOT NULL PRIMARY KEY,
                        [StoreId] BIGINT NOT NULL,
                        [Name] VARCHAR(250) NOT NULL,
                        [ViewOrder] INT NOT NULL,
                        [Extra] TEXT,
                        [Active] BOOLEAN NOT NULL,
                        [CreatedAt] TIMESTAMP DEFAULT CURRENT_TIMESTAMP
                    )");

            // This single-column index on StoreId serves the per-store listing of customer types.
            _dbConn.ExecuteNonQuery(@"CREATE INDEX IF NOT EXISTS CustomerTypeIdx ON CustomerType (StoreId)");

            // Customer keeps copies of related names (CustomerTypeName, CountryName, StateName,
            // CityName, SubdistrictName) next to their ids. Renaming a Country or CustomerType row
            // does not change the names already stored here. CountryId and CountryName are NOT
            // NULL, so every customer needs a country even though state, city and subdistrict can
            // be left empty. DOB and MembershipExpiry are DATETIME, which SQLite stores with
            // NUMERIC affinity, so their text or number form depends on what the caller writes.
            _dbConn.ExecuteNonQuery(@"
                    CREATE TABLE IF NOT EXISTS [Customer] (
                        [Id] BIGINT NOT NULL PRIMARY KEY,
                        [StoreId] BIGINT NOT NULL,
                        [CustomerTypeId] BIGINT,
                        [CustomerTypeName] VARCHAR(250),
                        [Name] VARCHAR(250) NOT NULL,
                        [Code] VARCHAR(25),
                        [Email] VARCHAR(50),
                        [Company] VARCHAR(250),
                        [Phone] VARCHAR(250),
                        [Address] VARCHAR(250),
                        [CountryId] VARCHAR(250) NOT NULL,
                        [CountryName] VARCHAR(250) NOT NULL,
                        [StateId] INT,
                        [StateName] VARCHAR(250),
                        [CityId] INT,
                        [CityName] VARCHAR(250),
                        [CityDistrict] VARCHAR(250),
                        [SubdistrictId] INT,
                        [SubdistrictName] VARCHAR(250),
                        [PostalCode] VARCHAR(250),
                        [DOB] DATETIME,
                        [IdentityNo] VARCHAR(250),
                        [IdentityType] VARCHAR(50),
                        [JoinLoyaltyPoints] BOOLEAN NOT NULL,
                        [MembershipHasExpiry] BOOLEAN NOT NULL,
                        [MembershipExpiry] DATETIME,
                        [PhotoUrl] VARCHAR(250),
                        [Notes] TEXT,
                        [Extra] TEXT,
                        [Active] BOOLEAN NOT NULL,
                        [CreatedAt] TIMESTAMP DEFAULT CURRENT_TIMESTAMP
                    )");

            // In this composite index, SQLite can use the leading columns from left to right. A
            // filter on StoreId, or on StoreId and Name, can use it. A search on Code or Name
            // alone cannot.
            _dbConn.ExecuteNonQuery(@"CREATE INDEX IF NOT EXISTS CustomerIdx ON Customer (StoreId, Name, Code)");


            // PaymentTypeId is a two-character type code, and the schema keeps no list of valid
            // codes. ExtraChargeRate is DECIMAL(14, 2), but SQLite gives DECIMAL NUMERIC affinity
            // and does not round to two places. For example, 1.255 is stored as 1.255.
            _dbConn.ExecuteNonQuery(@"
                    CREATE TABLE IF NOT EXISTS [PaymentMode] (
                        [Id] BIGINT NOT NULL PRIMARY KEY,
                        [StoreId] BIGINT NOT NULL,
                        [PaymentTypeId] CHAR(2) NOT NULL,
                        [Name] VARCHAR(250) NOT NULL,
                        [ExtraChargeRate] DECIMAL(14, 2) NOT NULL,
                        [ViewOrder] INT NOT NULL,
                        [Extra] TEXT,
                        [Active] BOOLEAN NOT NULL,
                        [CreatedAt] TIMESTAMP DEFAULT CURRENT_TIMESTAMP
                    )");

            // This index serves lookups of a store's payment modes by StoreId.
            _dbConn.ExecuteNonQuery(@"CREATE INDEX IF NOT EXISTS PaymentModeIdx ON PaymentMode (StoreId)");



            // A voucher's scope is stored as flags plus text lists. ValidForAll* turns on whole
            // categories, and the Valid*Ids columns hold id lists as plain TEXT. The format of
            // those lists is set by whatever code writes them, and SQL cannot index or join on the
            // ids inside them. ExpiryDate may be NULL, which fits the NoExpiry flag.
            _dbConn.ExecuteNonQuery(@"
                    CREATE TABLE IF NOT EXISTS [DiscountVoucher] (
                        [Id] BIGINT NOT NULL PRIMARY KEY,
                        [StoreId] BIGINT NOT NULL,
                        [Code] VARCHAR(15) NOT NULL,
                        [Title] VARCHAR(250) NOT NULL,
                        [ActiveDate] DATETIME NOT NULL,
                        [NoExpiry] BOOLEAN NOT NULL,
                        [ExpiryDate] DATETIME,
                        [MinOrderAmount] DECIMAL(14,2) NOT NULL,
                        [OncePerCustomer] BOOLEAN NOT NULL,
                        [DiscountAmount] DECIMAL(14,2) NOT NULL,
                        [DiscountRate] DECIMAL(8,4) NOT NULL,
                        [ShowInPOS] BOOLEAN NOT NULL,
                        [ValidForAllProducts] BOOLEAN NOT NULL,
                        [ValidForAllProductCombos] BOOLEAN NOT NULL,
                        [ValidForAllCustomers] BOOLEAN NOT NULL,
                        [ValidDiscountVoucherIds] TEXT,   
                        [ValidProductGroupIds] TEXT,        
                        [ValidProductIds] TEXT,        
                        [ValidProductComboIds] TEXT,     
                        [ValidCustomerTypeIds] TEXT,     
                        [ValidCustomerIds] TEXT,     
                        [Extra] TEXT,
                        [Active] BOOLEAN NOT NULL,
                        [CreatedAt] TIMESTAMP DEFAULT CURRENT_TIMESTAMP
                    )");

            // A lookup by StoreId and Code can use both index columns, for example when a voucher
            // code is entered for a given store.
            _dbConn.ExecuteNonQuery(@"CREATE INDEX IF NOT EXISTS DiscountVoucherIdx ON DiscountVoucher (StoreId, Code)");

            // CustomItem uses a text Id of up to 32 characters that the caller supplies, unlike
            // the numeric ids of the lookup tables. Price has no precision given and defaults to 0
            // when an insert leaves it out.
            _dbConn.ExecuteNonQuery(@"
                    CREATE TABLE IF NOT EXISTS [CustomItem] (
                        [Id] VARCHAR(32) NOT NULL PRIMARY KEY,
                        [StoreId] BIGINT NOT NULL,
                        [Name] VARCHAR(250) NOT NULL,
                        [Price] DECIMAL NOT NULL DEFAULT 0,
                        [CreatedAt] TIMESTAMP DEFAULT CURRENT_TIMESTAMP
                    )");

            // This index orders custom items by StoreId and then Name, which serves name searches
            // within one store.
            _dbConn.ExecuteNonQuery(@"CREATE INDEX IF NOT EXISTS CustomItemIdx ON CustomItem (StoreId, Name)");

            // Type is a single character and the schema does not list its allowed values.
            // InExTrans copies it into TransTypeType, next to the type's Id and Name.
            _dbConn.ExecuteNonQuery(@"
                    CREATE TABLE IF NOT EXISTS [InExTransType] (
                        [Id] BIGINT NOT NULL PRIMARY KEY,
                        [StoreId] BIGINT NOT NULL,
                        [Name] VARCHAR(250) NOT NULL,
                        [Type] CHAR(1) NOT NULL,
                        [ViewOrder] INT NOT NULL,
                        [Extra] TEXT,
                        [Active] BOOLEAN NOT NULL,
                        [CreatedAt] TIMESTAMP DEFAULT CURRENT_TIMESTAMP
                    )");

            // This index serves lookups of a store's InExTransType rows by StoreId.
            _dbConn.ExecuteNonQuery(@"CREATE INDEX IF NOT EXISTS InExTransTypeIdx ON InExTransType (StoreId)");

            // InExTrans rows have a 32-character text Id and a separate DbId, and both are NOT
            // NULL. ShiftBalanceId is nullable, and HasShiftBalance is a separate NOT NULL flag,
            // so nothing in the schema keeps the two in agreement. Deleted is a flag stored on the
            // row, so rows marked deleted stay in the table. UpdatedAt has no default and stays
            // NULL until an update sets it.
            _dbConn.ExecuteNonQuery(@"
                    CREATE TABLE IF NOT EXISTS [InExTrans] (
                        [Id] VARCHAR(32) NOT NULL PRIMARY KEY,
                        [DbId] BIGINT NOT NULL,
                        [StoreId] BIGINT NOT NULL,
                        [ShiftBalanceId] VARCHAR(32),
                        [Station] VARCHAR(50) NOT NULL,
                        [CashierId] BIGINT NOT NULL,
                        [CashierName] VARCHAR(50) NOT NULL,
                        [TransNo] VARCHAR(18) NOT NULL,
                        [TransSource] VARCHAR(50) NOT NULL,
                        [TransDate] DATETIME NOT NULL,
                        [TransTime] DATETIME NOT NULL,
                        [TransTypeId] BIGINT NOT NULL,
                        [TransTypeType] CHAR(1) NOT NULL,
                        [TransTypeName] VARCHAR(150) NOT NULL,
                        [CurrencyId] VARCHAR(3) NOT NULL,
                        [CurrencySymbol] VARCHAR(10) NOT NULL,
                        [Amount] DECIMAL(14,2),
                        [Notes] TEXT,
                        [Extra] TEXT,
                        [HasShiftBalance] BOOLEAN NOT NULL,
                        [Deleted] BOOLEAN NOT NULL,
                        [Posted] BOOLEAN NOT NULL,
                        [PostedAt] DATETIME,
                        [CreatedAt] TIMESTAMP DEFAULT CURRENT_TIMESTAMP,
                        [UpdatedAt] TIMESTAMP
                    )");

            // This five-column index helps only filters that start with StoreId. For example,
            // StoreId plus ShiftBalanceId can use it, but TransDate alone cannot.
            _dbConn.ExecuteNonQuery(@"CREATE INDEX IF NOT EXISTS InExTransIdx ON InExTrans (StoreId, ShiftBalanceId, CashierId, TransNo, TransDate)");

            // PrinterSetting is the only table here whose Id is INTEGER PRIMARY KEY AUTOINCREMENT.
            // SQLite assigns a new id when the insert leaves it out. With AUTOINCREMENT, ids of
            // deleted rows are not handed out again. ValidProductGroupIds is a text list like the
            // one in DiscountVoucher.
            _dbConn.ExecuteNonQuery(@"
                    CREATE TABLE IF NOT EXISTS [PrinterSetting] (
                        [Id] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
                        [StoreId] BIGINT NOT NULL,
                        [Name] VARCHAR(250) NOT NULL,
                        [PrinterDriverType] VARCHAR(250) NOT NULL,                        
                        [PrinterDestination] VARCHAR(250) NOT NULL,
                        [CashDrawerDestination] VARCHAR(250),
                        [LineDisplayDestination] VARCHAR(250),
                        [WithLogo] BOOLEAN NOT NULL,
                        [NumberCols] INT NOT NULL,
                        [PrintCopies] INT NOT NULL,
                        [ForCashier] BOOLEAN NOT NULL,
                        [AutoPrint] BOOLEAN NOT NULL,
                        [Activated] BOOLEAN NOT NULL,
                        [NoFormat] BOOLEAN NOT NULL,
                        [ValidProductGroupIds] TEXT,                        
                        [Extra] TEXT,
                        [CreatedAt] TIMESTAMP DEFAULT CURRENT_TIMESTAMP
                    )");

            // This index serves lookups of a store's printer settings by StoreId.
            _dbConn.ExecuteNonQuery(@"CREATE INDEX IF NOT EXISTS PrinterSettingIdx ON PrinterSetting (StoreId)");

            // ProductGroup forms a tree through ParentId, which is NOT NULL. Top-level groups
            // still need some value in ParentId, and the schema does not say which value marks a
            // root.
            _dbConn.ExecuteNonQuery(@"
                    CREATE TABLE IF NOT EXISTS [ProductGroup] (
                        [Id] BIGINT NOT NULL PRIMARY KEY,
                        [StoreId] BIGINT NOT NULL,
                        [Name] VARCHAR(150) NOT NULL,
                        [ParentId] BIGINT NOT NULL,
                        [ViewOrder] INT NOT NULL,
                        [Extra] TEXT,
                        [Active] BOOLEAN NOT NULL,
                        [CreatedAt] TIMESTAMP DEFAULT CURRENT_TIMESTAMP
                    )");

            // With (StoreId, ParentId), SQLite can fetch the children of one group within a store
            // straight from the index.
            _dbConn.ExecuteNonQuery(@"CREATE INDEX IF NOT EXISTS ProductGroupIdx ON ProductGroup (StoreId, ParentId)");

            // Stock columns use DECIMAL(12,4), which allows fractional quantities. As with every
            // DECIMAL here, SQLite does not enforce the scale. A whole value such as 3.0000 is
            // stored as the integer 3, because NUMERIC affinity converts exact whole reals to
            // integers. AddOns, Serials, PriceTiers and PredefinedOrderNotes are text blobs whose
            // format the schema does not define. Deleted and Active are separate NOT NULL flags.
            _dbConn.ExecuteNonQuery(@"
                    CREATE TABLE IF NOT EXISTS [Product] (
                        [Id] BIGINT NOT NULL PRIMARY KEY,
                        [StoreId] BIGINT NOT NULL,
                        [Name] VARCHAR(150) NOT NULL,
                        [SKU] VARCHAR(32),
                        [VariantLabel] VARCHAR(150),
                        [ProductGroupId] BIGINT NOT NULL,
                        [ProductGroupName] VARCHAR(150) NOT NULL,
                        [CurrencyId] VARCHAR(3) NOT NULL,
                        [MarketPrice] DECIMAL(14,2) NOT NULL,
                        [SellPrice] DECIMAL(14,2) NOT NULL,
                        [POSSellPriceDynamic] BOOLEAN NOT NULL,
                        [LoyaltyPoints] DECIMAL(14,2) NOT NULL,
                        [TrackInventory] BOOLEAN NOT NULL,
                        [StockQty] DECIMAL(12,4) NOT NULL,
                        [HoldQty] DECIMAL(12,4) NOT NULL,
                        [LowStockAlert] DECIMAL(12,4) NOT NULL,
                        [IsPopular] BOOLEAN NOT NULL,
                        [HasVariant] BOOLEAN NOT NULL,
                        [HasAddOn] BOOLEAN NOT NULL,
                        [AddOns] TEXT,
                        [Serials] TEXT,
                        [PriceTiers] TEXT,
                        [PredefinedOrderNotes] TEXT,
                        [Favorite] BOOLEAN NOT NULL,
                        [OrderWithSerial] BOOLEAN NOT NULL,
                        [Weight] DECIMAL(12,4) NOT NULL,
                        [PhotoUrl] TEXT,                        
                        [Extra] TEXT,
                        [Active] BOOLEAN NOT NULL,  
                        [Deleted] BOOLEAN NOT NULL,
                        [CreatedAt] TIMESTAMP DEFAULT CURRENT_TIMESTAMP
                    )");

            // This index helps filters that start with StoreId. A search on SKU alone cannot use
            // it, because SKU is the third column.
            _dbConn.ExecuteNonQuery(@"CREATE INDEX IF NOT EXISTS ProductIdx ON Product (StoreId, Name, SKU, ProductGroupId)");

            // Items stores the combo's contents as one TEXT value rather than in a child table.
            // SQL therefore cannot join a combo to its products. The matching column in sales is
            // ProductComboId on SalesOrderItem.
            _dbConn.ExecuteNonQuery(@"
                    CREATE TABLE IF NOT EXISTS [ProductCombo] (
                        [Id] BIGINT NOT NULL PRIMARY KEY,
                        [StoreId] BIGINT NOT NULL,
                        [Name] VARCHAR(150) NOT NULL,
                        [SKU] VARCHAR(32),
                        [CurrencyId] VARCHAR(3) NOT NULL,
                        [MarketPrice] DECIMAL(14,2) NOT NULL,
                        [SellPrice] DECIMAL(14,2) NOT NULL,
                        [SellPriceDynamic] BOOLEAN NOT NULL,
                        [LoyaltyPoints] DECIMAL(14,2) NOT NULL,
                        [Weight] DECIMAL(12,4) NOT NULL,
                        [Items] TEXT,                                                
                        [PhotoUrl] TEXT,                        
                        [Extra] TEXT,
                        [Active] BOOLEAN NOT NULL,                          
                        [CreatedAt] TIMESTAMP DEFAULT CURRENT_TIMESTAMP
                    )");

            // This index helps per-store searches by Name, then SKU.
            _dbConn.ExecuteNonQuery(@"CREATE INDEX IF NOT EXISTS ProductComboIdx ON ProductCombo (StoreId, Name, SKU)");

            // ProductVariant rows belong to a product through ProductId and have their own price,
            // stock and serial columns. The Product row's HasVariant flag is stored separately,
            // and the schema does not tie it to whether variant rows exist.
            _dbConn.ExecuteNonQuery(@"
                    CREATE TABLE IF NOT EXISTS [ProductVariant] (
                        [Id] BIGINT NOT NULL PRIMARY KEY,
                        [ProductId] BIGINT NOT NULL,
                        [StoreId] BIGINT NOT NULL,
                        [Name] VARCHAR(150) NOT NULL,
                        [SKU] VARCHAR(32),
                        [CurrencyId] VARCHAR(3) NOT NULL,
                        [MarketPrice] DECIMAL(14,2) NOT NULL,
                        [SellPrice] DECIMAL(14,2) NOT NULL,
                        [LoyaltyPoints] DECIMAL(14,2) NOT NULL,
                        [TrackInventory] BOOLEAN NOT NULL,
                        [StockQty] DECIMAL(12,4) NOT NULL,
                        [HoldQty] DECIMAL(12,4) NOT NULL,
                        [LowStockAlert] DECIMAL(12,4) NOT NULL,
                        [Serials] TEXT,
                        [Weight] DECIMAL(12,4) NOT NULL,
                        [PhotoUrl] TEXT,                        
                        [Extra] TEXT,
                        [ViewOrder] INTEGER NOT NULL,
                        [Active] BOOLEAN NOT NULL,  
                        [CreatedAt] TIMESTAMP DEFAULT CURRENT_TIMESTAMP
                    )");

            // Unlike most indexes here, this one leads with ProductId. It serves fetching a
            // product's variants, but a filter on StoreId alone cannot use it.
            _dbConn.ExecuteNonQuery(@"CREATE INDEX IF NOT EXISTS ProductVariantIdx ON ProductVariant (ProductId, StoreId, SKU)");

            // RestoLayout defines a grid by Cols and Rows. RestoLayoutItem rows place objects on
            // it by Col and Row. No CHECK constraint keeps an item's position inside its layout's
            // size.
            _dbConn.ExecuteNonQuery(@"
                    CREATE TABLE IF NOT EXISTS [RestoLayout] (
                        [Id] BIGINT NOT NULL PRIMARY KEY,
                        [StoreId] BIGINT NOT NULL,
                        [Name] VARCHAR(150) NOT NULL,
                        [Cols] INTEGER NOT NULL,
                        [Rows] INTEGER NOT NULL,
                        [ViewOrder] INTEGER NOT NULL,
                        [Extra] TEXT,
                        [Active] BOOLEAN NOT NULL,  
                        [CreatedAt] TIMESTAMP DEFAULT CURRENT_TIMESTAMP
                    )");

            // This index serves lookups of a store's layouts by StoreId.
            _dbConn.ExecuteNonQuery(@"CREATE INDEX IF NOT EXISTS RestoLayoutIdx ON RestoLayout (StoreId)");

            // Each layout item carries its own state columns: HasOrder, TotalGuest, IsBlocked and
            // BlockedReason. Those values live on the item row, not in a separate table.
            _dbConn.ExecuteNonQuery(@"
                    CREATE TABLE IF NOT EXISTS [RestoLayoutItem] (
                        [Id] BIGINT NOT NULL PRIMARY KEY,
                        [StoreId] BIGINT NOT NULL,
                        [RestoLayoutId] BIGINT NOT NULL,
                        [Name] VARCHAR(150) NOT NULL,
                        [ObjectType] VARCHAR(50),
                        [Col] INTEGER NOT NULL,
                        [Row] INTEGER NOT NULL,
                        [HasOrder] BOOLEAN NOT NULL,
                        [TotalGuest] INTEGER NOT NULL,
                        [IsBlocked] BOOLEAN NOT NULL,
                        [BlockedReason] TEXT,
                        [ViewOrder] INTEGER NOT NULL,
                        [Extra] TEXT,
                        [Active] BOOLEAN NOT NULL,  
                        [CreatedAt] TIMESTAMP DEFAULT CURRENT_TIMESTAMP
                    )");

            // A lookup of one layout's items within a store can use both columns of this index.
            _dbConn.ExecuteNonQuery(@"CREATE INDEX IF NOT EXISTS RestoLayoutItemIdx ON RestoLayoutItem (StoreId, RestoLayoutId)");

            // The key columns here are spelled dbId, while other tables use DbId. SQLite column
            // names are not case-sensitive, so queries written with either spelling match. OrderId
            // is VARCHAR(32), the same type as SalesOrder.Id, and OrderNo is stored as a copy
            // beside it. Status is a single character whose values the schema does not list.
            _dbConn.ExecuteNonQuery(@"
                    CREATE TABLE IF NOT EXISTS [CreditPayment] (
                        [Id] VARCHAR(32) NOT NULL PRIMARY KEY,
                        [dbId] BIGINT NOT NULL,
                        [StoreId] BIGINT NOT NULL,
                        [Station] VARCHAR(50) NOT NULL,
                        [OrderId] VARCHAR(32) NOT NULL,
                        [OrderNo] VARCHAR(18) NOT NULL,
                        [CashierId] BIGINT NOT NULL,
                        [CashierName] VARCHAR(50) NOT NULL,
                        [PaymentDate] DATETIME NOT NULL,
                        [PaymentModeId] BIGINT NOT NULL,
                        [PaymentModeName] VARCHAR(100) NOT NULL,
                        [PaymentRef] VARCHAR(100) NOT NULL,
                        [PaymentAmount] DECIMAL(14,2) NOT NULL,
                        [Notes] TEXT,
                        [Extra] TEXT,
                        [Status] CHAR(1) NOT NULL,
                        [Posted] BOOLEAN NOT NULL,
                        [PostedAt] DATETIME,
                        [CreatedAt] TIMESTAMP DEFAULT CURRENT_TIMESTAMP,
                        [UpdatedAt] TIMESTAMP
                    )");

            // Filters starting with StoreId can use this index, and it also covers adding OrderId
            // for one order's payments.
            _dbConn.ExecuteNonQuery(@"CREATE INDEX IF NOT EXISTS CreditPaymentIdx ON CreditPayment (StoreId, OrderId, OrderNo, PaymentDate)");

            // ShiftBalance stores expected, actual and difference amounts as separate NOT NULL
            // columns for cash and totals. No computed column or constraint ties them together, so
            // the writer must keep them consistent. StartTime and EndTime are both NOT NULL, so a
            // row needs an end time even when it is first inserted.
            _dbConn.ExecuteNonQuery(@"
                    CREATE TABLE IF NOT EXISTS [ShiftBalance] (
                        [Id] VARCHAR(32) NOT NULL PRIMARY KEY,
                        [dbId] BIGINT NOT NULL,
                        [StoreId] BIGINT NOT NULL,
                        [Station] VARCHAR(50) NOT NULL,
                        [CashierId] BIGINT NOT NULL,
                        [CashierName] VARCHAR(50) NOT NULL,
                        [ShiftDate] DATETIME NOT NULL,
                        [StartTime] DATETIME NOT NULL,
                        [EndTime] DATETIME NOT NULL,
                        [CurrencyId] VARCHAR(3) NOT NULL,
                        [CurrencySymbol] VARCHAR(10) NOT NULL,
                        [CashBeginAmount] DECIMAL(14,2) NOT NULL,
                        [CashSalesAmount] DECIMAL(14,2) NOT NULL,
                        [CashRefundAmount] DECIMAL(14,2) NOT NULL,
                        [CashVoidAmount] DECIMAL(14,2) NOT NULL,
                        [CashPayInAmount] DECIMAL(14,2) NOT NULL,
                        [CashPayOutAmount] DECIMAL(14,2) NOT NULL,
                        [CashExpectedAmount] DECIMAL(14,2) NOT NULL,
                        [CashActualAmount] DECIMAL(14,2) NOT NULL,
                        [CashDifferenceAmount] DECIMAL(14,2) NOT NULL,
                        [AdditionalExpectedAmount] DECIMAL(14,2) NOT NULL,
                        [TotalExpectedAmount] DECIMAL(14,2) NOT NULL,
                        [TotalActualAmount] DECIMAL(14,2) NOT NULL,
                        [TotalDifferenceAmount] DECIMAL(14,2) NOT NULL,
                        [Extra] TEXT,
                        [Status] CHAR(1) NOT NULL,
                        [Posted] BOOLEAN NOT NULL,
                        [PostedAt] DATETIME,
                        [CreatedAt] TIMESTAMP DEFAULT CURRENT_TIMESTAMP,
                        [UpdatedAt] TIMESTAMP
                    )");

            // This index serves per-store lookups by cashier and then shift date.
            _dbConn.ExecuteNonQuery(@"CREATE INDEX IF NOT EXISTS ShiftBalanceIdx ON ShiftBalance (StoreId, CashierId, ShiftDate)");

            // ShiftBalanceAdditional holds one row per payment mode for a shift, linked by
            // ShiftBalanceId. Its sales, refund, void, expected, actual and difference amounts
            // follow the same pattern as ShiftBalance's cash columns.
            _dbConn.ExecuteNonQuery(@"
                    CREATE TABLE IF NOT EXISTS [ShiftBalanceAdditional] (
                        [Id] VARCHAR(32) NOT NULL PRIMARY KEY,
                        [dbId] BIGINT NOT NULL,
                        [StoreId] BIGINT NOT NULL,
                        [ShiftBalanceId] VARCHAR(32) NOT NULL,
                        [PaymentModeId] BIGINT NOT NULL,
                        [PaymentModeName] VARCHAR(100) NOT NULL,                        
                        [SalesAmount] DECIMAL(14,2) NOT NULL,
                        [RefundAmount] DECIMAL(14,2) NOT NULL,
                        [VoidAmount] DECIMAL(14,2) NOT NULL,
                        [ExpectedAmount] DECIMAL(14,2) NOT NULL,
                        [ActualAmount] DECIMAL(14,2) NOT NULL,                       
                        [DifferenceAmount] DECIMAL(14,2) NOT NULL,
                        [Extra] TEXT,
                        [Deleted] BOOLEAN NOT NULL,
                        [CreatedAt] TIMESTAMP DEFAULT CURRENT_TIMESTAMP,
                        [UpdatedAt] TIMESTAMP
                    )");

            // A lookup of one shift's rows within a store can use both columns of this index.
            _dbConn.ExecuteNonQuery(@"CREATE INDEX IF NOT EXISTS ShiftBalanceAdditionalIdx ON ShiftBalanceAdditional (StoreId, ShiftBalanceId)");

            // SalesOrder has one row per order. Amounts, customer details, shipping and dropship
            // details, and up to two payment modes (PaymentModeId/PaymentModeId2 with
            // PaymentAmount/PaymentAmount2) all sit in the row itself. OrderNo is nullable, so a
            // row can exist before it gets a number. ShippingCountryId is CHAR(2) and
            // ShippingCourierId is VARCHAR(3), but SQLite enforces neither length. IsPaid, Status,
            // Posted and PostedFailed are NOT NULL. PostedAt and UpdatedAt stay NULL until they
            // are written.
            _dbConn.ExecuteNonQuery(@"                    
                    CREATE TABLE IF NOT EXISTS [SalesOrder] (
                        [Id] VARCHAR(32) NOT NULL PRIMARY KEY,
                        [DbId] BIGINT NOT NULL,
                        [StoreId] BIGINT NOT NULL,
                        [Station] VARCHAR(50) NOT NULL,
                        [OrderNo] VARCHAR(18),
                        [OrderDate] DATETIME NOT NULL,
                        [OrderTime] DATETIME NOT NULL,
                        [ServeById] BIGINT NOT NULL,
                        [ServeByName] VARCHAR(150) NOT NULL,
                        [CashierId] BIGINT NOT NULL,
                        [CashierName] VARCHAR(150),
                        [CustomerTypeId] BIGINT NOT NULL,
                        [CustomerTypeName] VARCHAR(150),
                        [CustomerId] BIGINT NOT NULL,
                        [CustomerName] VARCHAR(150),
                        [CustomerCode] VARCHAR(150),
                        [TableNo] VARCHAR(150),
                        [TotalGuest] INT NOT NULL,
                        [ShippingTo] VARCHAR(150),
                        [ShippingAddress] VARCHAR(500),
                        [ShippingPostalCode] VARCHAR(50),
                        [ShippingPhone] VARCHAR(50),
                        [ShippingCountryId] CHAR(2),
                        [ShippingCountryName] VARCHAR(250),
                        [ShippingStateId] INT,
                        [ShippingStateName] VARCHAR(250),
                        [ShippingCityId] INT,
                        [ShippingCityName] VARCHAR(250),
                        [ShippingSubdistrictId] INT,
                        [ShippingSubdistrictName] VARCHAR(250),
                        [DropshipStoreName] VARCHAR(150),
                        [DropshipSenderName] VARCHAR(150),
                        [DropshipContactPhone] VARCHAR(50),
                        [ShippingCourierId] VARCHAR(3),
                        [ShippingServiceType] VARCHAR(150),
                        [CurrencyId] VARCHAR(3),
                        [CurrencySymbol] VARCHAR(10),
                        [ExchangeRate] DECIMAL(14,6),
                        [DiscountName] VARCHAR(150),
                        [DiscountVoucherId] BIGINT,
                        [DiscountVoucherCode] VARCHAR(12),
                        [OrderAmount] DECIMAL(14,2),
                        [DiscountRate] DECIMAL(8,4),
                        [DiscountAmount] DECIMAL(14,2),
                        [ServiceChargeRate] DECIMAL(8,4),
                        [ServiceChargeAmount] DECIMAL(14,2),
                        [ShippingCost] DECIMAL(14,2),
                        [TaxRate] DECIMAL(8,4),
                        [TaxAmount] DECIMAL(14,2),
                        [RedeemedAmount] DECIMAL(14,2),
                        [RoundedAmount] DECIMAL(14,2),
                        [PaymentChargeRate] DECIMAL(14,2),
                        [PaymentChargeAmount] DECIMAL(14,2),
                        [TotalAmount] DECIMAL(14,2),
                        [TipsAmount] DECIMAL(14,2),
                        [CreditPaymentAmount] DECIMAL(14,2),
                        [PaymentCurrencyId] VARCHAR(3),
                        [PaymentCurrencySymbol] VARCHAR(10),
                        [PaymentExchangeRate] DECIMAL(8,4),
                        [TenderedAmount] DECIMAL(14,2),
                        [PaymentAmount] DECIMAL(14,2),
                        [PaymentAmount2] DECIMAL(14,2),
                        [ChangeAmount] DECIMAL(14,2),
                        [PaymentTerms] INT,
                        [PaymentDueDate] DATETIME,
                        [PaymentDate] DATETIME,
                        [PaymentModeId] BIGINT,
                        [PaymentModeName] VARCHAR(150),
                        [PaymentRef] VARCHAR(150),
                        [PaymentModeId2] BIGINT,
                        [PaymentModeName2] VARCHAR(150),
                        [PaymentRef2] VARCHAR(150),
                        [BeginningPoints] DECIMAL(14,2),
                        [EarnedPoints] DECIMAL(14,2),
                        [RedeemedPoints] DECIMAL(14,2),
                        [BalancePoints] DECIMAL(14,2),
                        [TotalWeight] DECIMAL(12,4),
                        [Remark] VARCHAR(250),
                        [Notes] TEXT,
                        [IsPaid] BOOLEAN NOT NULL,
                        [Extra] TEXT,
                        [Status] CHAR(1) NOT NULL,
                        [Posted] BOOLEAN NOT NULL,
                        [PostedFailed] BOOLEAN NOT NULL,
                        [PostedAt] DATETIME,
                        [CreatedAt] TIMESTAMP DEFAULT CURRENT_TIMESTAMP,
                        [UpdatedAt] TIMESTAMP
                    )");

            // This seven-column index helps only filters that start with StoreId. StoreId plus
            // OrderNo can use it, for example, but a search by CustomerId alone or PaymentDate
            // alone cannot.
            _dbConn.ExecuteNonQuery(@"CREATE INDEX IF NOT EXISTS SalesOrderIdx ON SalesOrder (StoreId, OrderNo, OrderDate, OrderTime, CashierId, CustomerId, PaymentDate)");

            // Each line item belongs to a sales order through SalesOrderId. It may reference a
            // product, a variant or a combo, and all three ids are nullable. ItemName and the
            // prices are copied onto the line, so later changes to Product rows do not change past
            // orders. RefundedQty is DECIMAL(14,2), while Qty is DECIMAL(12,4), and SQLite
            // enforces neither scale.
            _dbConn.ExecuteNonQuery(@"                
                    CREATE TABLE IF NOT EXISTS [SalesOrderItem] (
                        [Id] VARCHAR(32) NOT NULL PRIMARY KEY,
                        [DbId] BIGINT NOT NULL,
                        [StoreId] BIGINT NOT NULL,
                        [SalesOrderId] VARCHAR(32) NOT NULL,
                        [ProductGroupId] BIGINT,
                        [ProductId] BIGINT,
                        [ProductVariantId] BIGINT,
                        [ProductComboId] BIGINT,
                        [ItemName] VARCHAR(150),
                        [ItemVariantName] VARCHAR(150),
                        [ItemPhotoUrl] VARCHAR(150),
                        [SerialNo] VARCHAR(50),
                        [OriginalPrice] DECIMAL(14,2),
                        [Price] DECIMAL(14,2),
                        [AddonPrice] DECIMAL(14,2),
                        [Weight] DECIMAL(12,4),
                        [Qty] DECIMAL(12,4),
                        [DiscountRate] DECIMAL(12,4),
                        [DiscountAmount] DECIMAL(14,2),
                        [Amount] DECIMAL(14,2),
                        [TotalWeight] DECIMAL(12,4),
                        [LoyaltyPoints] DECIMAL(14,2),
                        [TotalLoyaltyPoints] DECIMAL(14,2),
                        [RefundedQty] DECIMAL(14,2),
                        [Note] TEXT,
                        [Extra] TEXT,
                        [Deleted] BOOLEAN NOT NULL,                        
                        [CreatedAt] TIMESTAMP DEFAULT CURRENT_TIMESTAMP,
                        [UpdatedAt] TIMESTAMP
                    )");

            // This index serves loading all items of one order within a store.
            _dbConn.ExecuteNonQuery(@"CREATE INDEX IF NOT EXISTS SalesOrderItemIdx ON SalesOrderItem (StoreId, SalesOrderId)");

            // Add-ons are linked to their order line through SalesOrderItemId. Name and Price are
            // copied onto the add-on row.
            _dbConn.ExecuteNonQuery(@"      
                    CREATE TABLE IF NOT EXISTS [SalesOrderItemAddOn] (
                        [Id] VARCHAR(32) NOT NULL PRIMARY KEY,
                        [DbId] BIGINT NOT NULL,
                        [StoreId] BIGINT NOT NULL,
                        [SalesOrderItemId] VARCHAR(32) NOT NULL,
                        [ProductAddonId] BIGINT,
                        [ProductId] BIGINT,
                        [Name] VARCHAR(150),
                        [Price] DECIMAL(14,2),
                        [Extra] TEXT,
                        [Deleted] BOOLEAN NOT NULL,                        
                        [CreatedAt] TIMESTAMP DEFAULT CURRENT_TIMESTAMP,
                        [UpdatedAt] TIMESTAMP
                    )");

            // This index serves fetching one line's add-ons by store and line id.
            _dbConn.ExecuteNonQuery(@"CREATE INDEX IF NOT EXISTS SalesOrderItemAddOnIdx ON SalesOrderItemAddOn (StoreId, SalesOrderItemId)");

            // SalesOrderItemProduct holds product rows under a line item, each with its own Qty
            // and SerialNo. It is linked through SalesOrderItemId.
            _dbConn.ExecuteNonQuery(@"      
                    CREATE TABLE IF NOT EXISTS [SalesOrderItemProduct] (
                        [Id] VARCHAR(32) NOT NULL PRIMARY KEY,
                        [DbId] BIGINT NOT NULL,
                        [StoreId] BIGINT NOT NULL,
                        [SalesOrderItemId] VARCHAR(32) NOT NULL,
                        [ProductId] BIGINT,
                        [ProductVariantId] BIGINT,
                        [ProductGroupId] BIGINT,
                        [ItemName] VARCHAR(150),
                        [ItemVariantName] VARCHAR(150),
                        [ItemPhotoUrl] VARCHAR(150),
                        [SerialNo] VARCHAR(50),
                        [Qty] DECIMAL(12,4),
                        [Extra] TEXT,
                        [Deleted] BOOLEAN NOT NULL,                        
                        [CreatedAt] TIMESTAMP DEFAULT CURRENT_TIMESTAMP,
                        [UpdatedAt] TIMESTAMP
                    )");

            // This index serves fetching one line's product rows by store and line id.
            _dbConn.ExecuteNonQuery(@"CREATE INDEX IF NOT EXISTS SalesOrderItemProductIdx ON SalesOrderItemProduct (StoreId, SalesOrderItemId)");

            // SalesReturn mirrors SalesOrder's header with return-specific columns. It refers to
            // its order only through OrderNo, a nullable text copy, and has no order Id column.
            // ReturnNo is nullable like OrderNo.
            _dbConn.ExecuteNonQuery(@"                 
                    CREATE TABLE IF NOT EXISTS [SalesReturn] (
                        [Id] VARCHAR(32) NOT NULL PRIMARY KEY,
                        [DbId] BIGINT NOT NULL,
                        [StoreId] BIGINT NOT NULL,
                        [Station] VARCHAR(50) NOT NULL,
                        [OrderNo] VARCHAR(18),
                        [ReturnNo] VARCHAR(18),
                        [ReturnDate] DATETIME NOT NULL,
                        [ReturnTime] DATETIME NOT NULL,
                        [CashierId] BIGINT NOT NULL,
                        [CashierName] VARCHAR(150),
                        [CustomerTypeId] BIGINT NOT NULL,
                        [CustomerTypeName] VARCHAR(150),
                        [CustomerId] BIGINT NOT NULL,
                        [CustomerName] VARCHAR(150),
                        [CustomerCode] VARCHAR(150),
                        [CurrencyId] VARCHAR(3),
                        [CurrencySymbol] VARCHAR(10),
                        [ExchangeRate] DECIMAL(14,6),
                        [AdditionalDescription] VARCHAR(250),
                        [AdditionalAmount] DECIMAL(14,2),
                        [SubtotalAmount] DECIMAL(14,2),
                        [TotalAmount] DECIMAL(14,2),
                        [RefundedPoints] DECIMAL(14,2),
                        [Notes] TEXT,
                        [Extra] TEXT,
                        [Status] CHAR(1) NOT NULL,
                        [Posted] BOOLEAN NOT NULL,
                        [PostedFailed] BOOLEAN NOT NULL,
                        [PostedAt] DATETIME,
                        [CreatedAt] TIMESTAMP DEFAULT CURRENT_TIMESTAMP,
                        [UpdatedAt] TIMESTAMP
                    )");

            // Filters starting with StoreId can use this index, and adding OrderNo serves finding
            // the returns made against one order number.
            _dbConn.ExecuteNonQuery(@"CREATE INDEX IF NOT EXISTS SalesReturnIdx ON SalesReturn (StoreId, OrderNo, ReturnNo, ReturnDate, ReturnTime, CashierId, CustomerId)");

            // Each return line can point back to the order line it reverses through OrderItemId.
            // Both that column and MaxQty are nullable. Nothing in the schema stops Qty from
            // exceeding MaxQty or the quantity on the original order line.
            _dbConn.ExecuteNonQuery(@"                
                    CREATE TABLE IF NOT EXISTS [SalesReturnItem] (
                        [Id] VARCHAR(32) NOT NULL PRIMARY KEY,
                        [DbId] BIGINT NOT NULL,
                        [StoreId] BIGINT NOT NULL,
                        [SalesReturnId] VARCHAR(32) NOT NULL,
                        [OrderItemId] VARCHAR(32),
                        [ProductGroupId] BIGINT,
                        [ProductId] BIGINT,
                        [ProductVariantId] BIGINT,
                        [ProductComboId] BIGINT,
                        [ItemName] VARCHAR(150),
                        [ItemVariantName] VARCHAR(150),
                        [ItemPhotoUrl] VARCHAR(150),
                        [SerialNo] VARCHAR(50),
                        [Price] DECIMAL(14,2),
                        [AddonPrice] DECIMAL(14,2),
                        [Qty] DECIMAL(12,4),
                        [MaxQty] DECIMAL(12,4),
                        [DiscountRate] DECIMAL(12,4),
                        [DiscountAmount] DECIMAL(14,2),
                        [Amount] DECIMAL(14,2),
                        [LoyaltyPoints] DECIMAL(14,2),
                        [TotalLoyaltyPoints] DECIMAL(14,2),
                        [Reason] TEXT,
                        [Note] TEXT,
                        [Extra] TEXT,
                        [Deleted] BOOLEAN NOT NULL,                        
                        [CreatedAt] TIMESTAMP DEFAULT CURRENT_TIMESTAMP,
                        [UpdatedAt] TIMESTAMP
                    )");

            // This index serves loading all lines of one return within a store.
            _dbConn.ExecuteNonQuery(@"CREATE INDEX IF NOT EXISTS SalesReturnItemIdx ON SalesReturnItem (StoreId, SalesReturnId)");

            // This table has the same layout as SalesOrderItemAddOn, but for return lines. SQLite
            // type names are not case-sensitive, so the BIGINt spelling gets the same integer
            // affinity as BIGINT.
            _dbConn.ExecuteNonQuery(@"      
                    CREATE TABLE IF NOT EXISTS [SalesReturnItemAddOn] (
                        [Id] VARCHAR(32) NOT NULL PRIMARY KEY,
                        [DbId] BIGINT NOT NULL,
                        [StoreId] BIGINT NOT NULL,
                        [SalesReturnItemId] VARCHAR(32) NOT NULL,
                        [ProductAddonId] BIGINt,
                        [ProductId] BIGINT,
                        [Name] VARCHAR(150),
                        [Price] DECIMAL(14,2),
                        [Extra] TEXT,
                        [Deleted] BOOLEAN NOT NULL,                        
                        [CreatedAt] TIMESTAMP DEFAULT CURRENT_TIMESTAMP,
                        [UpdatedAt] TIMESTAMP
                    )");

            // This index serves fetching one return line's add-ons by store and line id.
            _dbConn.ExecuteNonQuery(@"CREATE INDEX IF NOT EXISTS SalesReturnItemAddOnIdx ON SalesReturnItemAddOn (StoreId, SalesReturnItemId)");

            // This table has the same layout as SalesOrderItemProduct, but for return lines. It is
            // linked through SalesReturnItemId.
            _dbConn.ExecuteNonQuery(@"      
                    CREATE TABLE IF NOT EXISTS [SalesReturnItemProduct] (
                        [Id] VARCHAR(32) NOT NULL PRIMARY KEY,
                        [DbId] BIGINT NOT NULL,
                        [StoreId] BIGINT NOT NULL,
                        [SalesReturnItemId] VARCHAR(32) NOT NULL,
                        [ProductId] BIGINT,
                        [ProductVariantId] BIGINT,
                        [ProductGroupId] BIGINT,
                        [ItemName] VARCHAR(150),
                        [ItemVariantName] VARCHAR(150),
                        [ItemPhotoUrl] VARCHAR(150),
                        [SerialNo] VARCHAR(50),
                        [Qty] DECIMAL(12,4),
                        [Extra] TEXT,
                        [Deleted] BOOLEAN NOT NULL,                        
                        [CreatedAt] TIMESTAMP DEFAULT CURRENT_TIMESTAMP,
                        [UpdatedAt] TIMESTAMP
                    )");

            // This index serves fetching one return line's product rows by store and line id.
            _dbConn.ExecuteNonQuery(@"CREATE INDEX IF NOT EXISTS SalesReturnItemProductIdx ON SalesReturnItemProduct (StoreId, SalesReturnItemId)");

            // TransLog records one row per action on an object, identified by the integer
            // ObjectType and the text ObjectId. ObjectRef is VARCHAR(18), the same type used for
            // OrderNo, ReturnNo and TransNo. Action is required text, and Reason is optional.
            _dbConn.ExecuteNonQuery(@"
                    CREATE TABLE IF NOT EXISTS [TransLog] (
                        [Id] VARCHAR(32) NOT NULL PRIMARY KEY,
                        [StoreId] BIGINT NOT NULL,
                        [ObjectType] INT NOT NULL,
                        [ObjectId] VARCHAR(32) NOT NULL,
                        [ObjectRef] VARCHAR(18),
                        [ActionType] VARCHAR(50) NOT NULL,
                        [ActionTime] DATETIME NOT NULL,
                        [ActionById] BIGINT NOT NULL,
                        [ActionByName] VARCHAR(50) NOT NULL,
                        [Action] TEXT NOT NULL,
                        [Reason] TEXT,
                        [CreatedAt] TIMESTAMP DEFAULT CURRENT_TIMESTAMP
                    )");

            // This index lets the log for one object within a store be read in ActionTime order,
            // because ActionTime follows StoreId and ObjectId in the index.
            _dbConn.ExecuteNonQuery(@"CREATE INDEX IF NOT EXISTS TransLogIdx ON TransLog (StoreId, ObjectId, ActionTime)");
        }
    }
}
