/*
 * Holds a customer record exchanged as JSON or data contract and adds read-only properties that
 * turn its fields into display text, colour strings and flags for the user interface. Four
 * nullable integer keys live in private fields that the serializers fill. Public int properties
 * expose them, with 0 standing for a missing value. The display properties are computed on every
 * read from the current field values. They are not serialized, because the data-contract attribute
 * makes both serializers take only marked members. The Extra string is parsed on demand into a
 * CustomerExtra object.
 */
using System;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using MelbeZa.Helper;
using RestSharp;

namespace MelbeZa.Model.db
{
    [DataContract]
    public class Customer
    {
        [DataMember(Name = "id")]
        [JsonProperty("id")]
        public long Id { get; set; }

        [DataMember(Name = "store_id")]
        [JsonProperty("store_id")]
        public long StoreId { get; set; }

        /// <summary>
        /// Private so that a null or missing value can be kept as null. The attributes make both
        /// serializers read and write this field directly, bypassing CustomerTypeId.
        /// </summary>
        [DataMember(Name = "customer_type_id")]
        [JsonProperty("customer_type_id")]
        private Nullable<int> customerTypeId;

        /// <summary>
        /// A null key reads as 0, so through this property an absent type and a type of 0 look the
        /// same. The setter always stores a non-null value. StateId, CityId and SubdistrictId below
        /// follow the same pattern.
        /// </summary>
        public int CustomerTypeId
        {
            get
            {
                if (customerTypeId == null)
                {
                    return 0;
                }
                else
                {
                    return customerTypeId ?? default(int);
                }
            }
            set
            {
                customerTypeId = value;
            }
        }

        [DataMember(Name = "customer_type_name")]
        [JsonProperty("customer_type_name")]
        public string CustomerTypeName { get; set; }

        [DataMember(Name = "name")]
        [JsonProperty("name")]
        public string Name { get; set; }

        [DataMember(Name = "code")]
        [JsonProperty("code")]
        public string Code { get; set; }

        [DataMember(Name = "email")]
        [JsonProperty("email")]
        public string Email { get; set; }

        [DataMember(Name = "company")]
        [JsonProperty("company")]
        public string Company { get; set; }

        [DataMember(Name = "phone")]
        [JsonProperty("phone")]
        public string Phone { get; set; }

        [DataMember(Name = "address")]
        [JsonProperty("address")]
        public string Address { get; set; }

        [DataMember(Name = "country_id")]
        [JsonProperty("country_id")]
        public string CountryId { get; set; }

        [DataMember(Name = "country_name")]
        [JsonProperty("country_name")]
        public string CountryName { get; set; }

        [DataMember(Name = "state_id")]
        [JsonProperty("state_id")]
        private Nullable<int> stateId;

        public int StateId
        {
            get
            {
                if (stateId == null)
                {
                    return 0;
                }
                else
                {
                    return stateId ?? default(int);
                }
            }
            set
            {
                stateId = value;
            }
        }

        [DataMember(Name = "state_name")]
        [JsonProperty("state_name")]
        public string StateName { get; set; }

        [DataMember(Name = "city_id")]
        [JsonProperty("city_id")]
        private Nullable<int> cityId;

        public int CityId
        {
            get
            {
                if (cityId == null)
                {
                    return 0;
                }
                else
                {
                    return cityId ?? default(int);
                }
            }
            set
            {
                cityId = value;
            }
        }


        [DataMember(Name = "city_name")]
        [JsonProperty("city_name")]
        public string CityName { get; set; }

        [DataMember(Name = "city_district")]
        [JsonProperty("city_district")]
        public string CityDistrict { get; set; }

        /// <summary>
        /// The field's casing differs from the property SubdistrictId, but the serialized key comes
        /// from the attribute, so JSON uses subdistrict_id.
        /// </summary>
        [DataMember(Name = "subdistrict_id")]
        [JsonProperty("subdistrict_id")]
        private Nullable<int> subDistrictId;

        public int SubdistrictId
        {
            get
            {
                if (subDistrictId == null)
                {
                    return 0;
                }
                else
                {
                    return subDistrictId ?? default(int);
                }
            }
            set
            {
                subDistrictId = value;
            }
        }



        [DataMember(Name = "subdistrict_name")]
        [JsonProperty("subdistrict_name")]
        public string SubdistrictName { get; set; }

        [DataMember(Name = "postal_code")]
        [JsonProperty("postal_code")]
        public string PostalCode { get; set; }

        /// <summary>
        /// When no date is assigned it keeps the DateTime default, which FDOB shows as "-".
        /// </summary>
        [DataMember(Name = "dob")]
        [JsonProperty("dob")]
        public DateTime DOB { get; set; }

        [DataMember(Name = "identity_no")]
        [JsonProperty("identity_no")]
        public string IdentityNo { get; set; }

        [DataMember(Name = "identity_type")]
        [JsonProperty("identity_type")]
        public string IdentityType { get; set; }

        [DataMember(Name = "join_loyalty_points")]
        [JsonProperty("join_loyalty_points")]
        public bool JoinLoyaltyPoints { get; set; }

        [DataMember(Name = "membership_has_expiry")]
        [JsonProperty("membership_has_expiry")]
        public bool MembershipHasExpiry { get; set; }

        /// <summary>
        /// Meaningful only when MembershipHasExpiry is true; every display property below checks
        /// that flag before using this date.
        /// </summary>
        [DataMember(Name = "membership_expiry")]
        [JsonProperty("membership_expiry")]
        public DateTime MembershipExpiry { get; set; }

        [DataMember(Name = "photo_url")]
        [JsonProperty("photo_url")]
        public string PhotoUrl { get; set; }

        [DataMember(Name = "notes")]
        [JsonProperty("notes")]
        public string Notes { get; set; }

        [DataMember(Name = "extra")]
        [JsonProperty("extra")]
        public string Extra { get; set; }

        [DataMember(Name = "active")]
        [JsonProperty("active")]
        public bool Active { get; set; }

        [DataMember(Name = "error")]
        [JsonProperty("error")]
        public string Error { get; set; }

        /// <summary>
        /// Appends the expiry in day, short-month, year form only when membership expires. Because
        /// EmailPhone may end with the customer type on a second line, the expiry then follows the
        /// type. For example, email a@b, no phone and type VIP give "E. a@b", a newline, then "VIP
        /// (Exp. …)".
        /// </summary>
        public string EmailPhoneExpiry
        {
            get
            {
                if (MembershipHasExpiry)
                {
                    return String.Format("{0} (Exp. {1})", EmailPhone, MembershipExpiry.ToString("dd MMM yyyy"));
                }
                else
                {
                    return EmailPhone;
                }
            }
        }

        /// <summary>
        /// Builds up to two lines: contact details, then the customer type. For example, Email a@b,
        /// Phone 123 and type VIP give "E. a@b P.123", a newline, then "VIP". With only a phone,
        /// the leading space of " P.123" is trimmed away.
        /// </summary>
        public string EmailPhone
        {
            get
            {
                string result = "";

                if (Email != null && Email.Length > 0)
                {
                    result = "E. " + Email;
                }

                if (Phone != null && Phone.Length > 0)
                {
                    result += " P." + Phone;
                }

                result = result.Trim();

                // The newline is added only when there is contact text. With neither email nor
                // phone the result is just CustomerTypeName, or an empty string when that is null.
                if (result.Length > 0) result += "\n";

                result += CustomerTypeName;

                return result;
            }
        }

        public string FDOB
        {
            get
            {
                // Any date not after the cutoff, including the default DateTime of an unset value,
                // shows as "-".
                if (DOB > new DateTime(1900, 1, 1))
                {
                    return DOB.ToString("dd MMM yyyy");
                }
                else
                {
                    return "-";
                }
            }
        }

        /// <summary>
        /// Shows "-" whenever membership has no expiry, whatever date MembershipExpiry holds.
        /// </summary>
        public string FMembershipExpiryDate
        {
            get
            {
                if (MembershipHasExpiry)
                {
                    return MembershipExpiry.ToString("dd MMM yyyy");
                }
                else
                {
                    return "-";
                }                
            }
        }

        /// <summary>
        /// Returns a colour string for binding. The first one is used only when membership has an
        /// expiry earlier than today. An expiry of today or later, or no expiry, gets the second.
        /// </summary>
        public string MembershipExpiryForeground
        {
            get
            {
                if (MembershipHasExpiry && MembershipExpiry < DateTime.Today)
                {
                    return "#D32F2F";
                }
                else
                {
                    return "#212121";
                } 
            }
        }

        public string IconContent
        {
            get
            {
                // A null Name yields an empty string instead of being passed to
                // Utility.GetFirstTwoChars.
                if (Name == null) return "";

                return Utility.GetFirstTwoChars(Name);
            }
        }

        public string IconBackground
        {
            get
            {
                // Convert.ToInt32 on the long Id throws OverflowException when the Id lies outside
                // the Int32 range, so this getter fails for such customers.
                return Utility.GetMaterialColor(Convert.ToInt32(this.Id));
            }
        }

        /// <summary>
        /// Not serialized. The two properties below expose this flag and its negation, so by
        /// default IsCustomer is false and IsCustomerButton is true.
        /// </summary>
        public Boolean FlagCustomer { get; set; } = false;

        public Boolean IsCustomer
        {
            get
            {
                if (FlagCustomer == true)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public Boolean IsCustomerButton
        {
            get
            {
                if (FlagCustomer == false)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Kept nullable, so a missing or null value stays null instead of reading as 0 like the
        /// integer keys above.
        /// </summary>
        [DataMember(Name = "is_new_customer_comission")]
        [JsonProperty("is_new_customer_comission")]
        public Nullable<int> IsNewCustomerComission { get; set; }

        /// <summary>
        /// Parses Extra anew on each read, so changes made to the returned object are not written
        /// back into Extra. A null or empty Extra gives a fresh default CustomerExtra, and text
        /// that is not valid JSON makes the getter throw.
        /// </summary>
        public CustomerExtra ExtraDeserialize
        {
            get
            {
                if (!String.IsNullOrEmpty(Extra))
                {
                    return JsonConvert.DeserializeObject<CustomerExtra>(Extra);
                }
                else
                {
                    return new CustomerExtra();
                }
            }
        }

    }

}
