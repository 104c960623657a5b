/*
 * Holds a customer record exchanged as JSON, mapping snake_case keys onto properties through both
 * Newtonsoft JsonProperty and DataMember attributes, and keeps a free-form Extra JSON string that
 * is parsed on demand into CustomerExtra. CustomerExtensions writes a separate Customer type into
 * a SQLite Customer table with parameterized INSERT, UPDATE and DELETE statements and an existence
 * check, all keyed on Id. Those methods share no state beyond the connection the caller passes in,
 * and none of them opens or closes it. CustomerExtra and Membership describe the shape read out of
 * the Extra text.
 */
using Dapper;
using Newtonsoft.Json;
using MelbeZa.Data;
using MelbeZa.Helper;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Windows;

namespace MelbeZa.Model.db
{
    public class CustomerDetail
    {

        [DataMember(Name = "id")]
        [JsonProperty("id")]
        public long Id { get; set; }

        [DataMember(Name = "store_id")]
        [JsonProperty("store_id")]
        public long StoreId { get; set; }

        [DataMember(Name = "code")]
        [JsonProperty("code")]
        public string Code { get; set; }

        [DataMember(Name = "name")]
        [JsonProperty("name")]
        public string Name { get; set; }

        [DataMember(Name = "email")]
        [JsonProperty("email")]
        public string Email { get; set; }

        /// <summary>
        /// Non-nullable, so a payload without a birth date leaves DateTime.MinValue here rather
        /// than null.
        /// </summary>
        [DataMember(Name = "dob")]
        [JsonProperty("dob")]
        public DateTime DOB { get; set; }

        [DataMember(Name = "phone")]
        [JsonProperty("phone")]
        public string Phone { get; set; }

        [DataMember(Name = "customer_type_id")]
        [JsonProperty("customer_type_id")]
        public long CustomerTypeId { get; set; }

        [DataMember(Name = "customer_type_name")]
        [JsonProperty("customer_type_name")]
        public string CustomerTypeName { get; set; }

        /// <summary>
        /// Typed as Object, so Newtonsoft keeps whatever JSON arrives: objects and arrays become
        /// JObject or JArray, and scalars become primitive values, which callers must inspect at
        /// runtime.
        /// </summary>
        [DataMember(Name = "customer_type_membership_id")]
        [JsonProperty("customer_type_membership_id")]
        public Object CustomerTypeMembershipId { get; set; }

        [DataMember(Name = "address")]
        [JsonProperty("address")]
        public string Address { get; set; }

        [DataMember(Name = "city_id")]
        [JsonProperty("city_id")]
        public int CityId { get; set; }

        [DataMember(Name = "city_name")]
        [JsonProperty("city_name")]
        public string CityName { get; set; }

        [DataMember(Name = "city_district")]
        [JsonProperty("city_district")]
        public string CityDistrict { get; set; }

        [DataMember(Name = "subdistrict_id")]
        [JsonProperty("subdistrict_id")]
        public int SubdistrictId { get; set; }

        [DataMember(Name = "subdistrict_name")]
        [JsonProperty("subdistrict_name")]
        public string SubdistrictName { get; set; }

        [DataMember(Name = "state_id")]
        [JsonProperty("state_id")]
        public int StateId { get; set; }

        [DataMember(Name = "state_name")]
        [JsonProperty("state_name")]
        public string StateName { get; set; }

        [DataMember(Name = "country_id")]
        [JsonProperty("country_id")]
        public string CountryId { get; set; }

        [DataMember(Name = "country_name")]
        [JsonProperty("country_name")]
        public string CountryName { get; set; }

        [DataMember(Name = "postal_code")]
        [JsonProperty("postal_code")]
        public string PostalCode { get; set; }

        [DataMember(Name = "notes")]
        [JsonProperty("notes")]
        public string Notes { get; set; }

        /// <summary>
        /// Nullable, unlike MembershipExpiry below, which falls back to DateTime.MinValue when
        /// absent.
        /// </summary>
        [DataMember(Name = "expiry_date")]
        [JsonProperty("expiry_date")]
        public DateTime? ExpiryDate { get; set; }

        [DataMember(Name = "is_frozen")]
        [JsonProperty("is_frozen")]
        public bool IsFrozen { get; set; }

        [DataMember(Name = "status")]
        [JsonProperty("status")]
        public string Status { get; set; }

        [DataMember(Name = "modified_sync_time")]
        [JsonProperty("modified_sync_time")]
        public DateTime ModifiedSyncTime { get; set; }

        [DataMember(Name = "membership_expiry")]
        [JsonProperty("membership_expiry")]
        public DateTime MembershipExpiry { get; set; }

        [DataMember(Name = "membership_has_expiry")]
        [JsonProperty("membership_has_expiry")]
        public bool MembershipHasExpiry { get; set; }

        [DataMember(Name = "active")]
        [JsonProperty("active")]
        public bool Active { get; set; }

        [DataMember(Name = "membership_code")]
        [JsonProperty("membership_code")]
        public string MembershipCode { get; set; }

        [DataMember(Name = "membership_use")]
        [JsonProperty("membership_use")]
        public bool MembershipUse { get; set; }

        /// <summary>
        /// Elements stay untyped JSON tokens, and a payload without this key leaves the list null
        /// rather than empty.
        /// </summary>
        [DataMember(Name = "membership_vehicle")]
        [JsonProperty("membership_vehicle")]
        public List<Object> MembershipVehicle { get; set; }

        [DataMember(Name = "extra")]
        [JsonProperty("extra")]
        public string Extra { get; set; }

        /// <summary>
        /// Parses Extra again on every read and returns a new instance, so changes made to the
        /// returned object are never written back into Extra. Null or empty Extra yields a default
        /// CustomerExtra, while malformed JSON makes Newtonsoft throw.
        /// </summary>
        public CustomerExtra ExtraDeserialize
        {
            get
            {
                if (!string.IsNullOrEmpty(Extra))
                    return JsonConvert.DeserializeObject<CustomerExtra>(Extra);
                return new CustomerExtra();
            }
        }

        [DataMember(Name = "balance_deposit")]
        [JsonProperty("balance_deposit")]
        public decimal BalanceDeposit { get; set; }

        [DataMember(Name = "on_hold_deposit")]
        [JsonProperty("on_hold_deposit")]
        public decimal OnHoldDeposit { get; set; }

        [DataMember(Name = "refund_history")]
        [JsonProperty("refund_history")]
        public List<Object> RefundHistory { get; set; }

        [DataMember(Name = "is_no_expiry")]
        [JsonProperty("is_no_expiry")]
        public bool IsNoExpiry { get; set; }

        /// <summary>
        /// Receives the whole customer_type_membership JSON value, separate from the id held in
        /// CustomerTypeMembershipId.
        /// </summary>
        [DataMember (Name = "customer_type_membership")]
        [JsonProperty("customer_type_membership")]
        public Object customer_type_membership { get; set; }

        [DataMember(Name = "membership")]
        [JsonProperty("membership")]
        public Object Membership { get; set; }

        [DataMember(Name = "customer_type")]
        [JsonProperty("customer_type")]
        public Object CustomerType { get; set; }

        [DataMember(Name = "error")]
        [JsonProperty("error")]
        public string Error { get; set; }

    }

    public static class CustomerExtensions
    {
        /// <summary>
        /// Id is inserted explicitly rather than generated. The column list also uses members that
        /// CustomerDetail lacks, such as Company, IdentityNo and PhotoUrl.
        /// </summary>
        public static long Save(this Customer customer, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                INSERT INTO Customer (Id, StoreId, CustomerTypeId, CustomerTypeName, Name, Code, Email, Company, Phone, Address, CountryId, CountryName, StateId, StateName, CityId, CityName, CityDistrict, SubdistrictId, SubdistrictName, PostalCode, DOB, IdentityNo, IdentityType, JoinLoyaltyPoints, MembershipHasExpiry, MembershipExpiry, PhotoUrl, Notes, Extra, Active)
                VALUES (@Id, @StoreId, @CustomerTypeId, @CustomerTypeName, @Name, @Code, @Email, @Company, @Phone, @Address, @CountryId, @CountryName, @StateId, @StateName, @CityId, @CityName, @CityDistrict, @SubdistrictId, @SubdistrictName, @PostalCode, @DOB, @IdentityNo, @IdentityType, @JoinLoyaltyPoints, @MembershipHasExpiry, @MembershipExpiry, @PhotoUrl, @Notes, @Extra, @Active)", customer);
            // Returns the connection's last inserted rowid, not the Id property. It reflects the
            // most recent successful insert on this connection.
            return connection.LastInsertRowId;
        }

        public static bool ExistsInDb(this Customer customer, SQLiteConnection connection)
        {
            // COUNT(1) always returns exactly one row, even when nothing matches, so First()
            // cannot fail. The dynamic Count is cast to int and tested, so 0 gives false and 1
            // gives true.
            return (int)connection.Query("SELECT COUNT(1) as 'Count' FROM Customer WHERE Id = @Id", new { customer.Id }).First().Count > 0;
        }

        /// <summary>
        /// Overwrites every listed column from the object, so properties left unset write their
        /// default values. If no row has this Id, the statement simply changes nothing.
        /// </summary>
        public static void Update(this Customer customer, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery($@"
                UPDATE Customer
                SET
                StoreId = @StoreId, CustomerTypeId = @CustomerTypeId, CustomerTypeName = @CustomerTypeName, Name = @Name, Code = @Code, Email = @Email, Company = @Company, Phone = @Phone, 
                Address = @Address, CountryId = @CountryId, CountryName = @CountryName, StateId = @StateId, StateName = @StateName, CityId = @CityId, 
                CityName = @CityName, CityDistrict = @CityDistrict, SubdistrictId = @SubdistrictId, SubdistrictName = @SubdistrictName, PostalCode = @PostalCode, 
                DOB = @DOB, IdentityNo = @IdentityNo, IdentityType = @IdentityType, JoinLoyaltyPoints = @JoinLoyaltyPoints, MembershipHasExpiry = @MembershipHasExpiry, 
                MembershipExpiry = @MembershipExpiry, PhotoUrl = @PhotoUrl, Notes = @Notes, Extra = @Extra, Active = @Active
                WHERE Id = @Id", customer);
        }

        public static void Delete(this Customer customer, SQLiteConnection connection)
        {
            // Only Id is read from the customer. Deleting an Id that is not present affects zero
            // rows.
            connection.ExecuteNonQuery("DELETE FROM Customer WHERE Id = @Id", customer);
        }
    }

    /// <summary>
    /// Target shape for CustomerDetail.Extra. Keys missing from the JSON leave the matching members
    /// at their defaults.
    /// </summary>
    public class CustomerExtra
    {
        [DataMember(Name = "gender")]
        [JsonProperty("gender")]
        public Gender Gender { get; set; }

        [DataMember(Name = "membership")]
        [JsonProperty("membership")]
        public Membership Membership { get; set; }

        /// <summary>
        /// Newtonsoft reads and writes a private field when it carries JsonProperty, so the
        /// is_new_customer_comission key lands here. Making the field nullable separates an absent
        /// key from an explicit false.
        /// </summary>
        [DataMember(Name = "is_new_customer_comission")]
        [JsonProperty("is_new_customer_comission")]
        bool? isNewCustomerComission;

        public bool IsNewCustomerComission
        {
            // An absent or null key reads as false. A value assigned through the setter is always
            // stored as non-null.
            get => isNewCustomerComission ?? false;
            set { isNewCustomerComission = value; }
        }
    }

    /// <summary>
    /// ExpiryDate is kept as raw text and is never parsed into a date here.
    /// </summary>
    public class Membership
    {
        [DataMember(Name = "code")]
        [JsonProperty("code")]
        public string Code { get; set; }

        [DataMember(Name = "expiry_date")]
        [JsonProperty("expiry_date")]
        public string ExpiryDate { get; set; }
    }
}
