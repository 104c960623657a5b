/*
 * Holds one outlet's settings as deserialized from JSON, mapping snake_case keys onto properties
 * through paired DataMember and JsonProperty attributes so that DataContractSerializer and
 * Json.NET use the same names. Most members are plain flags, rates and strings. A set of computed
 * properties derives permissions, plan checks and dates from them; IsPassKeyRequired, for example,
 * combines IsSupervisor with PassKeyForDraft. The date helpers parse Expiry and CurrentDate to
 * count the days left before expiry. The validation methods take a server date from the caller and
 * turn the offline and backdate settings into PaymentValidation results, always running the
 * offline check first.
 */
using Gma.QrCodeNet.Encoding.DataBits;
using Newtonsoft.Json;
using RestSharp.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using MelbeZa.Helper;
using MelbeZa.Properties;
using System.Globalization;
using System.Data.Common;
using System.Data;

namespace MelbeZa.Model
{
	/// <summary>
	/// DataContract makes serialization opt-in: DataContractSerializer writes only members marked
	/// DataMember, and Json.NET applies the same opt-in when this attribute is present. As a
	/// result, the computed properties and BackgroundColor never appear in the payload.
	/// </summary>
	[DataContract]
	public class Store
	{
		[DataMember(Name = "id")]
		[JsonProperty("id")]
		public long Id { set; get; }

		[DataMember(Name = "name")]
		[JsonProperty("name")]
		public string Name { set; get; }

		[DataMember(Name = "parent_store_id")]
		[JsonProperty("parent_store_id")]
		public long ParentStoreId { set; get; }

		[DataMember(Name = "url_id")]
		[JsonProperty("url_id")]
		public string UrlId { set; get; }

		/// <summary>
		/// Role code that IsSupervisor compares against AS, SP and OW using string.Equals, which is
		/// ordinal, so the codes are case-sensitive.
		/// </summary>
		[DataMember(Name = "role_id")]
		[JsonProperty("role_id")]
		public string RoleId { set; get; }

		[DataMember(Name = "role_name")]
		[JsonProperty("role_name")]
		public string RoleName { set; get; }

		[DataMember(Name = "logo_url")]
		[JsonProperty("logo_url")]
		public string LogoUrl { set; get; }

		[DataMember(Name = "kiosk_logo_url")]
		[JsonProperty("kiosk_logo_url")]
		public string KioskLogoUrl { set; get; }

		[DataMember(Name = "kiosk_banner_url")]
		[JsonProperty("kiosk_banner_url")]
		public string KioskBannerUrl { set; get; }

		[DataMember(Name = "expiry")]
		[JsonProperty("expiry")]
		public string Expiry { set; get; }

		[DataMember(Name = "currency_id")]
		[JsonProperty("currency_id")]
		public string CurrencyId { set; get; }

		[DataMember(Name = "currency_symbol")]
		[JsonProperty("currency_symbol")]
		public string CurrencySymbol { set; get; }

		[DataMember(Name = "currency_dec_point")]
		[JsonProperty("currency_dec_point")]
		public string CurrencyDecPoint { set; get; }

		[DataMember(Name = "currency_dec_digit")]
		[JsonProperty("currency_dec_digit")]
		public int CurrencyDecDigit { set; get; }

		[DataMember(Name = "currency_thousands_sep")]
		[JsonProperty("currency_thousands_sep")]
		public string CurrencyThousandsSep { set; get; }

		[DataMember(Name = "currency_rounding")]
		[JsonProperty("currency_rounding")]
		public decimal CurrencyRounding { set; get; }

		[DataMember(Name = "address")]
		[JsonProperty("address")]
		public string Address { set; get; }

		[DataMember(Name = "country_id")]
		[JsonProperty("country_id")]
		public string CountryId { set; get; }

		[DataMember(Name = "country_name")]
		[JsonProperty("country_name")]
		public string CountryName { set; get; }

		[DataMember(Name = "state_id")]
		[JsonProperty("state_id")]
		public int StateId { set; get; }

		[DataMember(Name = "state_name")]
		[JsonProperty("state_name")]
		public string StateName { set; get; }

		[DataMember(Name = "city_id")]
		[JsonProperty("city_id")]
		public int CityId { set; get; }

		[DataMember(Name = "city_name")]
		[JsonProperty("city_name")]
		public string CityName { set; get; }

		[DataMember(Name = "store_phone_1")]
		[JsonProperty("store_phone_1")]
		public string StorePhone1 { set; get; }

		[DataMember(Name = "store_phone_2")]
		[JsonProperty("store_phone_2")]
		public string StorePhone2 { set; get; }

		[DataMember(Name = "store_phone_3")]
		[JsonProperty("store_phone_3")]
		public string StorePhone3 { set; get; }

		[DataMember(Name = "tax_name")]
		[JsonProperty("tax_name")]
		public string TaxName { set; get; }

		[DataMember(Name = "tax_rate")]
		[JsonProperty("tax_rate")]
		public decimal TaxRate { set; get; }

		[DataMember(Name = "price_tax_included")]
		[JsonProperty("price_tax_included")]
		public bool PriceTaxIncluded { set; get; }

		[DataMember(Name = "shipping_taxable")]
		[JsonProperty("shipping_taxable")]
		public bool ShippingTaxable { set; get; }

		/// <summary>
		/// The attributes sit on this private field rather than on ServiceChargeRate.
		/// Deserialization therefore stores the raw rate here, unaffected by
		/// PriceServiceChargeIncluded, and serialization writes that raw value back out.
		/// </summary>
		[DataMember(Name = "service_charge_rate")]
		[JsonProperty("service_charge_rate")]
		private decimal serviceChargeRate;
		/// <summary>
		/// Effective rate for callers: 0 when PriceServiceChargeIncluded is set, otherwise the raw
		/// rate. With a raw rate of 5, it reads 0 when the flag is set and 5 when it is not. The
		/// setter always stores the raw value, so reading back what was just set can give 0.
		/// </summary>
		public decimal ServiceChargeRate
		{
			get
			{
				return PriceServiceChargeIncluded ? 0 : serviceChargeRate;
			}
			set
			{
				serviceChargeRate = value;
			}
		}


		[DataMember(Name = "tax_optional")]
		[JsonProperty("tax_optional")]
		public bool TaxOptional { set; get; }

		[DataMember(Name = "service_charge_optional")]
		[JsonProperty("service_charge_optional")]
		public bool ServiceChargeOptional { set; get; }

		[DataMember(Name = "service_charge_name")]
		[JsonProperty("service_charge_name")]
		public string ServiceChargeName { set; get; }

		/// <summary>
		/// Holds a value only; whether a pass key is asked for is decided by the matching
		/// Is...Required property, not by this text.
		/// </summary>
		[DataMember(Name = "pass_key")]
		[JsonProperty("pass_key")]
		public string PassKey { set; get; }

		[DataMember(Name = "s_token")]
		[JsonProperty("s_token")]
		public string SToken { set; get; }

		[DataMember(Name = "rc_token")]
		[JsonProperty("rc_token")]
		public string RcToken { set; get; }

		[DataMember(Name = "rl_token")]
		[JsonProperty("rl_token")]
		public string RlToken { set; get; }

		[DataMember(Name = "pass_key_discount")]
		[JsonProperty("pass_key_discount")]
		public string PassKeyDiscount { set; get; }

		[DataMember(Name = "pass_key_customer")]
		[JsonProperty("pass_key_customer")]
		public string PassKeyCustomer { set; get; }

		/// <summary>
		/// Read through IsPassKeyRequired, which ignores this flag for supervisors.
		/// </summary>
		[DataMember(Name = "pass_key_for_draft")]
		[JsonProperty("pass_key_for_draft")]
		public bool PassKeyForDraft { set; get; }

		[DataMember(Name = "pass_key_for_discount")]
		[JsonProperty("pass_key_for_discount")]
		public bool PassKeyForDiscount { set; get; }

		[DataMember(Name = "pass_key_for_customer")]
		[JsonProperty("pass_key_for_customer")]
		public bool PassKeyForCustomer { set; get; }

		[DataMember(Name = "s_key")]
		[JsonProperty("s_key")]
		public string SKey { set; get; }

		[DataMember(Name = "receipt_header")]
		[JsonProperty("receipt_header")]
		public string ReceiptHeader { set; get; }

		[DataMember(Name = "receipt_footer")]
		[JsonProperty("receipt_footer")]
		public string ReceiptFooter { set; get; }

		[DataMember(Name = "with_shift")]
		[JsonProperty("with_shift")]
		public bool WithShift { set; get; }

		[DataMember(Name = "shift_start_cash")]
		[JsonProperty("shift_start_cash")]
		public decimal ShiftStartCash { set; get; }

		[DataMember(Name = "with_lpoint")]
		[JsonProperty("with_lpoint")]
		public bool WithLpoint { set; get; }

		[DataMember(Name = "lpoint_redeem_point")]
		[JsonProperty("lpoint_redeem_point")]
		public decimal LpointRedeemPoint { set; get; }

		[DataMember(Name = "lpoint_redeem_amount")]
		[JsonProperty("lpoint_redeem_amount")]
		public decimal LpointRedeemAmount { set; get; }

		[DataMember(Name = "lpoint_redeem_discount_rate")]
		[JsonProperty("lpoint_redeem_discount_rate")]
		public decimal LpointRedeemDiscountRate { set; get; }

		[DataMember(Name = "lpoint_valid_customer_type_ids")]
		[JsonProperty("lpoint_valid_customer_type_ids")]
		public string LpointValidCustomerTypeIds { set; get; }

		[DataMember(Name = "resto_mode")]
		[JsonProperty("resto_mode")]
		public bool RestoMode { set; get; }

		[DataMember(Name = "resto_pessimistic_order")]
		[JsonProperty("resto_pessimistic_order")]
		public bool RestoPessimisticOrder { set; get; }

		/// <summary>
		/// Only the presence of this text matters here: TrackServer is true when it is non-empty
		/// and the store is not freemium, and its content is not parsed.
		/// </summary>
		[DataMember(Name = "servers")]
		[JsonProperty("servers")]
		public string Servers { set; get; }

		/// <summary>
		/// Holds a JSON array that IsStaff deserializes into a Cashier list on every call, so it
		/// must be set to valid JSON before IsStaff is used.
		/// </summary>
		[DataMember(Name = "cashiers")]
		[JsonProperty("cashiers")]
		public string Cashiers { set; get; }

		/// <summary>
		/// Read through IsFreemium, which returns it unchanged.
		/// </summary>
		[DataMember(Name = "pos_freemium")]
		[JsonProperty("pos_freemium")]
		public bool Posfreemium { set; get; }

		[DataMember(Name = "hide_closing_expected_amount")]
		[JsonProperty("hide_closing_expected_amount")]
		public bool HideClosingExpectedAmount { set; get; }

		[DataMember(Name = "disallow_sell_no_stock")]
		[JsonProperty("disallow_sell_no_stock")]
		public bool DisallowSellNoStock { set; get; }

		[DataMember(Name = "verify_stock_kitchen")]
		[JsonProperty("verify_stock_kitchen")]
		public bool VerifyStockKitchen { set; get; }

		[DataMember(Name = "disable_print_check")]
		[JsonProperty("disable_print_check")]
		public bool DisablePrintCheck { set; get; }

		[DataMember(Name = "hide_order_no")]
		[JsonProperty("hide_order_no")]
		public bool HideOrderNo { set; get; }

		[DataMember(Name = "hide_customer_list")]
		[JsonProperty("hide_customer_list")]
		public bool HideCustomerList { set; get; }

		[DataMember(Name = "hide_stock")]
		[JsonProperty("hide_stock")]
		public bool HideStock { set; get; }

		[DataMember(Name = "disable_dine_in")]
		[JsonProperty("disable_dine_in")]
		public bool DisableDineIn { set; get; }

		[DataMember(Name = "service_charge_non_taxable")]
		[JsonProperty("service_charge_non_taxable")]
		public bool ServiceChargeNonTaxable { set; get; }

		[DataMember(Name = "pos_self_service")]
		[JsonProperty("pos_self_service")]
		public bool PosSelfService { set; get; }

		[DataMember(Name = "take_away_no_service_charge")]
		[JsonProperty("take_away_no_service_charge")]
		public bool TakeAwayNoServiceCharge { set; get; }

		[DataMember(Name = "take_away_no_tax")]
		[JsonProperty("take_away_no_tax")]
		public bool TakeAwayNoTax { set; get; }

		[DataMember(Name = "sync_secs")]
		[JsonProperty("sync_secs")]
		public int SyncSecs { set; get; }

		[DataMember(Name = "sync_stock_secs")]
		[JsonProperty("sync_stock_secs")]
		public int SyncStockSecs { set; get; }

		[DataMember(Name = "flast_order_no")]
		[JsonProperty("flast_order_no")]
		public string FlastOrderNo { set; get; }

		[DataMember(Name = "last_order_no")]
		[JsonProperty("last_order_no")]
		public int LastOrderNo { set; get; }

		[DataMember(Name = "last_return_no")]
		[JsonProperty("last_return_no")]
		public int LastReturnNo { set; get; }

		[DataMember(Name = "disable_reprint_open_drawer")]
		[JsonProperty("disable_reprint_open_drawer")]
		public bool DisableReprintOpenDrawer { set; get; }

		[DataMember(Name = "print_kitchen_normal_font")]
		[JsonProperty("print_kitchen_normal_font")]
		public bool PrintKitchenNormalFont { set; get; }

		[DataMember(Name = "ovo_activated")]
		[JsonProperty("ovo_activated")]
		public bool OvoActivated { set; get; }

		[DataMember(Name = "ovo_is_qris")]
		[JsonProperty("ovo_is_qris")]
		public bool OvoIsQris { set; get; }

		[DataMember(Name = "ovo_extra_charge_rate")]
		[JsonProperty("ovo_extra_charge_rate")]
		public decimal OvoExtraChargeRate { set; get; }

		[DataMember(Name = "shopeepay_activated")]
		[JsonProperty("shopeepay_activated")]
		public bool ShopeepayActivated { set; get; }

		[DataMember(Name = "shopeepay_extra_charge_rate")]
		[JsonProperty("shopeepay_extra_charge_rate")]
		public decimal ShopeepayExtraChargeRate { set; get; }

		[DataMember(Name = "shopeepay_free_mdr_until")]
		[JsonProperty("shopeepay_free_mdr_until")]
		public string ShopeepayFreeMdrUntil { set; get; }

		[DataMember(Name = "dana_activated")]
		[JsonProperty("dana_activated")]
		public bool DanaActivated { set; get; }

		[DataMember(Name = "dana_extra_charge_rate")]
		[JsonProperty("dana_extra_charge_rate")]
		public decimal DanaExtraChargeRate { set; get; }

		[DataMember(Name = "netzme_activated")]
		[JsonProperty("netzme_activated")]
		public bool NetzmeActivated { set; get; }

		[DataMember(Name = "netzme_extra_charge_rate")]
		[JsonProperty("netzme_extra_charge_rate")]
		public decimal NetzmeExtraChargeRate { set; get; }

		[DataMember(Name = "netzme_soundbox_activated")]
		[JsonProperty("netzme_soundbox_activated")]
		public bool NetzmeSoundboxActivated { set; get; }

		[DataMember(Name = "netzme_soundbox_extra_charge_rate")]
		[JsonProperty("netzme_soundbox_extra_charge_rate")]
		public decimal NetzmeSoundboxExtraChargeRate { set; get; }

		[DataMember(Name = "jakpreneur_activated")]
		[JsonProperty("jakpreneur_activated")]
		public bool JakpreneurActivated { set; get; }

		[DataMember(Name = "jakpreneur_extra_charge_rate")]
		[JsonProperty("jakpreneur_extra_charge_rate")]
		public decimal JakpreneurExtraChargeRate { set; get; }

		[DataMember(Name = "tcash_activated")]
		[JsonProperty("tcash_activated")]
		public bool TcashActivated { set; get; }

		[DataMember(Name = "tcash_extra_charge_rate")]
		[JsonProperty("tcash_extra_charge_rate")]
		public decimal TcashExtraChargeRate { set; get; }

		[DataMember(Name = "qrisbcapayment_activated")]
		[JsonProperty("qrisbcapayment_activated")]
		public bool QrisBcaPaymentActivated { set; get; }

		[DataMember(Name = "qrisbcapayment_extra_charge_rate")]
		[JsonProperty("qrisbcapayment_extra_charge_rate")]
		public decimal QrisBcaPaymentExtraChargeRate { set; get; }

		[DataMember(Name = "tcash_socket_url")]
		[JsonProperty("tcash_socket_url")]
		public string TcashSocketUrl { set; get; }

		[DataMember(Name = "receipt_disabled_reprint")]
		[JsonProperty("receipt_disabled_reprint")]
		public bool ReceiptDisabledReprint { set; get; }

		[DataMember(Name = "receipt_hide_combo_items")]
		[JsonProperty("receipt_hide_combo_items")]
		public bool ReceiptHideComboItems { set; get; }

		[DataMember(Name = "receipt_merge_qty")]
		[JsonProperty("receipt_merge_qty")]
		public bool ReceiptMergeQty { set; get; }

		[DataMember(Name = "receipt_compact")]
		[JsonProperty("receipt_compact")]
		public bool ReceiptCompact { set; get; }

		[DataMember(Name = "plan_type_id")]
		[JsonProperty("plan_type_id")]
		public string PlanTypeId { set; get; }

		[DataMember(Name = "hide_online_transactions")]
		[JsonProperty("hide_online_transactions")]
		public bool HideOnlineTransactions { set; get; }

		[DataMember(Name = "disabled_continue_edit_item")]
		[JsonProperty("disabled_continue_edit_item")]
		public bool DisabledContinueEditItem { set; get; }

		[DataMember(Name = "select_table_required")]
		[JsonProperty("select_table_required")]
		public bool SelectTableRequired { set; get; }

		[DataMember(Name = "disallowed_pending_order")]
		[JsonProperty("disallowed_pending_order")]
		public bool DisallowedPendingOrder { set; get; }

		[DataMember(Name = "disallowed_add_inex_type")]
		[JsonProperty("disallowed_add_inex_type")]
		public bool DisallowedAddInexType { set; get; }

		[DataMember(Name = "credit_payment_disallowed")]
		[JsonProperty("credit_payment_disallowed")]
		public bool CreditPaymentDisallowed { set; get; }

		[DataMember(Name = "credit_payment_check_balance")]
		[JsonProperty("credit_payment_check_balance")]
		public bool CreditPaymentCheckBalance { set; get; }

		[DataMember(Name = "validate_dynamic_buy_price")]
		[JsonProperty("validate_dynamic_buy_price")]
		public bool ValidateDynamicBuyPrice { set; get; }

		[DataMember(Name = "receipt_print_number_items")]
		[JsonProperty("receipt_print_number_items")]
		public bool ReceiptPrintNumberItems { set; get; }

		[DataMember(Name = "receipt_print_item_notes")]
		[JsonProperty("receipt_print_item_notes")]
		public bool ReceiptPrintItemNotes { set; get; }

		[DataMember(Name = "bill_before_meal")]
		[JsonProperty("bill_before_meal")]
		public bool BillBeforeMeal { set; get; }

		[DataMember(Name = "kiosk_on_start_select_dine_in")]
		[JsonProperty("kiosk_on_start_select_dine_in")]
		public bool KioskOnStartSelectDineIn { set; get; }

		[DataMember(Name = "kiosk_on_start_select_table")]
		[JsonProperty("kiosk_on_start_select_table")]
		public bool KioskOnStartSelectTable { set; get; }

		[DataMember(Name = "kiosk_on_start_input_total_guest")]
		[JsonProperty("kiosk_on_start_input_total_guest")]
		public bool KioskOnStartInputTotalGuest { set; get; }

		[DataMember(Name = "kiosk_on_start_input_customer")]
		[JsonProperty("kiosk_on_start_input_customer")]
		public bool KioskOnStartInputCustomer { set; get; }

		[DataMember(Name = "kiosk_on_start_input_initial")]
		[JsonProperty("kiosk_on_start_input_initial")]
		public bool KioskOnStartInputInitial { set; get; }

		[DataMember(Name = "kiosk_on_payment_input_customer")]
		[JsonProperty("kiosk_on_payment_input_customer")]
		public bool KioskOnPaymentInputCustomer { set; get; }

		[DataMember(Name = "receipt_custom_win")]
		[JsonProperty("receipt_custom_win")]
		public bool ReceiptCustomWin { set; get; }

		[DataMember(Name = "receipt_check_title_normal")]
		[JsonProperty("receipt_check_title_normal")]
		public bool ReceiptCheckTitleNormal { set; get; }

		[DataMember(Name = "disallowed_custom_item")]
		[JsonProperty("disallowed_custom_item")]
		public bool DisallowedCustomItem { set; get; }

		[DataMember(Name = "order_no_reset_daily")]
		[JsonProperty("order_no_reset_daily")]
		public bool OrderNoResetDaily { set; get; }

		[DataMember(Name = "disabled_draft_time")]
		[JsonProperty("disabled_draft_time")]
		public bool DisabledDraftTime { set; get; }

		/// <summary>
		/// Nullable backing field, so a key that is absent or null leaves it null. AlwaysPassKey
		/// then reads false instead of the serializer having to supply a value.
		/// </summary>
		[DataMember(Name = "always_pass_key")]
		[JsonProperty("always_pass_key")]
		private bool? alwaysPassKey;

		public bool AlwaysPassKey
		{
			set => alwaysPassKey = value;
			get => alwaysPassKey ?? false;
		}

		/// <summary>
		/// Same nullable pattern: a missing or null value reads as 0 through PassKeyDelay.
		/// </summary>
		[DataMember(Name = "pass_key_delay")]
		[JsonProperty("pass_key_delay")]
		private int? passKeyDelay;

		public int PassKeyDelay
		{
			set => passKeyDelay = value;
			get => passKeyDelay ?? 0;
		}


		[DataMember(Name = "with_queue")]
		[JsonProperty("with_queue")]
		public bool WithQueue { set; get; }

		[DataMember(Name = "queue_prefix")]
		[JsonProperty("queue_prefix")]
		public string QueuePrefix { set; get; }

		[DataMember(Name = "with_jurnal_id")]
		[JsonProperty("with_jurnal_id")]
		public bool WithJurnalId { set; get; }

		[DataMember(Name = "staff_only_view_today_trans")]
		[JsonProperty("staff_only_view_today_trans")]
		public bool StaffOnlyViewTodayTrans { set; get; }

		[DataMember(Name = "course_line_groups")]
		[JsonProperty("course_line_groups")]
		public string CourseLineGroups { set; get; }

		[DataMember(Name = "with_self_order")]
		[JsonProperty("with_self_order")]
		public bool WithSelfOrder { set; get; }

		[DataMember(Name = "lpoint_earn_by_order_amount")]
		[JsonProperty("lpoint_earn_by_order_amount")]
		public bool LpointEarnByOrderAmount { set; get; }

		[DataMember(Name = "lpoint_earn_spend_amount")]
		[JsonProperty("lpoint_earn_spend_amount")]
		public decimal LpointEarnSpendAmount { set; get; }

		[DataMember(Name = "lpoint_earn_points")]
		[JsonProperty("lpoint_earn_points")]
		public decimal LpointEarnPoints { set; get; }

		[DataMember(Name = "lpoint_earn_multipliable")]
		[JsonProperty("lpoint_earn_multipliable")]
		public bool LpointEarnMultipliable { set; get; }

		[DataMember(Name = "lpoint_earn_selective")]
		[JsonProperty("lpoint_earn_selective")]
		public bool LpointEarnSelective { set; get; }

		[DataMember(Name = "show_collect")]
		[JsonProperty("show_collect")]
		public bool ShowCollect { set; get; }

		[DataMember(Name = "tax_before_disc")]
		[JsonProperty("tax_before_disc")]
		public bool TaxBeforeDisc { set; get; }

		[DataMember(Name = "food_delivery_with_service_charge")]
		[JsonProperty("food_delivery_with_service_charge")]
		public bool FoodDeliveryWithServiceCharge { set; get; }

		[DataMember(Name = "food_delivery_with_tax")]
		[JsonProperty("food_delivery_with_tax")]
		public bool FoodDeliveryWithTax { set; get; }

		[DataMember(Name = "food_delivery_with_rounding")]
		[JsonProperty("food_delivery_with_rounding")]
		public bool FoodDeliveryWithRounding { set; get; }

		/// <summary>
		/// Same nullable pattern: a missing or null value reads as false through
		/// VerifyProductSerial.
		/// </summary>
		[DataMember(Name = "verify_product_serial")]
		[JsonProperty("verify_product_serial")]
		private bool? verifyProductSerial;
		public bool VerifyProductSerial
		{
			set => verifyProductSerial = value;
			get => verifyProductSerial ?? false;
		}

		[DataMember(Name = "round_down_less")]
		[JsonProperty("round_down_less")]
		public decimal RoundDownLess { set; get; }

		[DataMember(Name = "deposit_activated")]
		[JsonProperty("deposit_activated")]
		public bool DepositActivated { set; get; }

		[DataMember(Name = "on_hold_deposit_rate")]
		[JsonProperty("on_hold_deposit_rate")]
		public decimal OnHoldDepositRate { set; get; }

		[DataMember(Name = "sync_self_order_secs")]
		[JsonProperty("sync_self_order_secs")]
		public int SyncSelfOrderSecs { set; get; }

		[DataMember(Name = "windows_version")]
		[JsonProperty("windows_version")]
		public string WindowsVersion { set; get; }

		[DataMember(Name = "is_angkasapura")]
		[JsonProperty("is_angkasapura")]
		public bool IsAngkasapura { set; get; }

		[DataMember(Name = "angkasapura")]
		[JsonProperty("angkasapura")]
		public Airport Angkasapura { set; get; }

		[DataMember(Name = "mandatory_phone")]
		[JsonProperty("mandatory_phone")]
		public bool MandatoryPhone { set; get; }

		[DataMember(Name = "mandatory_gender")]
		[JsonProperty("mandatory_gender")]
		public bool MandatoryGender { set; get; }

		/// <summary>
		/// Nested object whose presence alone drives IsFranchisee. A missing key leaves it null,
		/// which makes IsFranchisee false.
		/// </summary>
		[DataMember(Name = "franchisee")]
		[JsonProperty("franchisee")]
		public Franchisee Franchisee { set; get; }

		[DataMember(Name = "is_bio_aqua")]
		[JsonProperty("is_bio_aqua")]
		public bool IsBioAqua { set; get; }

		[DataMember(Name = "pos_hide_split_bill")]
		[JsonProperty("pos_hide_split_bill")]
		public bool PosHideSplitBill { set; get; }

		[DataMember(Name = "pos_whitelabel")]
		[JsonProperty("pos_whitelabel")]
		public bool PosWhitelabel { set; get; }

		/// <summary>
		/// Stored as text rather than bool. IsUomEnabled treats any value containing the character
		/// 1 as enabled: "1" and "10" both count, "0" does not. The value must be non-null before
		/// IsUomEnabled is read, since Contains is called on it directly.
		/// </summary>
		[DataMember(Name = "uom_enabled")]
		[JsonProperty("uom_enabled")]
		public string UomEnabled { set; get; }
		public bool IsUomEnabled { get { return UomEnabled.Contains("1"); } }

		/// <summary>
		/// Payment identifiers as 64-bit numbers. With no initializer, this stays null when the key
		/// is missing, as does PayProductPaymentList.
		/// </summary>
		[DataMember(Name = "topup_deposit_payment_list")]
		[JsonProperty("topup_deposit_payment_list")]
		public List<long> TopupDepositPaymentList { set; get; }

		[DataMember(Name = "pay_product_payment_list")]
		[JsonProperty("pay_product_payment_list")]
		public List<long> PayProductPaymentList { set; get; }

		[DataMember(Name = "notify_template")]
		[JsonProperty("notify_template")]
		public NotifyTempate NotifyTemplate { set; get; }

		[DataMember(Name = "is_earn_point_on_redeem")]
		[JsonProperty("is_earn_point_on_redeem")]
		public bool IsEarnPointOnRedeem { set; get; }

		[DataMember(Name = "is_customer_comission_for_new_customer_only")]
		[JsonProperty("is_customer_comission_for_new_customer_only")]
		public bool IsCustomerComissionForNewCustomerOnly { set; get; }

		[DataMember(Name = "allow_same_customer_as_referral")]
		[JsonProperty("allow_same_customer_as_referral")]
		public bool AllowSameCustomerAsReferral { set; get; }

		[DataMember(Name = "is_tax_11_12")]
		[JsonProperty("is_tax_11_12")]
		public bool IsTax11_12 { set; get; }
		/// <summary>
		/// Constant factor of eleven twelfths, 0.9166666666666666666666666667 in decimal. It does
		/// not depend on IsTax11_12, and with no attributes it is not serialized.
		/// </summary>
		public decimal Tax11_12 { get { return 11m / 12m; } }

		/// <summary>
		/// Unlike the other nullable flags, a missing or null value here reads as true, so a
		/// payload without this key still requires a customer. A plain bool would have defaulted to
		/// false.
		/// </summary>
		[DataMember(Name = "pos_customer_required")]
		[JsonProperty("pos_customer_required")]
		private bool? posCustomerRequired;
		public bool PosCustomerRequired
		{
			set => posCustomerRequired = value;
			get => posCustomerRequired ?? true;
		}

		/// <summary>
		/// Has neither DataMember nor JsonProperty, so it is never read from or written to the
		/// payload; it only carries a value set in code.
		/// </summary>
		public string BackgroundColor { get; set; }

		/// <summary>
		/// True only for role codes AS, SP and OW. RoleId must be set, because Equals is called on
		/// it and a null RoleId would throw.
		/// </summary>
		public bool IsSupervisor
		{
			get
			{
				if (RoleId.Equals("AS") || RoleId.Equals("SP") || RoleId.Equals("OW")) return true;
				return false;
			}
		}

		/// <summary>
		/// The draft pass key applies only to non-supervisors: RoleId OW gives false even when
		/// PassKeyForDraft is set, while any other role follows the flag.
		/// </summary>
		public bool IsPassKeyRequired
		{
			get
			{
				return !IsSupervisor && PassKeyForDraft;
			}
		}

		/// <summary>
		/// Same supervisor exemption as IsPassKeyRequired, applied to PassKeyForDiscount.
		/// </summary>
		public bool IsDiscountPassKeyRequired
		{
			get
			{
				return !IsSupervisor && PassKeyForDiscount;
			}
		}

		/// <summary>
		/// Same supervisor exemption, applied to PassKeyForCustomer.
		/// </summary>
		public bool IsCustomerPassKeyRequired
		{
			get
			{
				return !IsSupervisor && PassKeyForCustomer;
			}
		}

		/// <summary>
		/// Mirrors Posfreemium; within this class, only TrackServer reads it.
		/// </summary>
		public bool IsFreemium
		{
			get
			{
				if (Posfreemium) return true;
				return false;
			}
		}

		/// <summary>
		/// Needs all three conditions at once: Servers is not null, has at least one character, and
		/// the store is not freemium.
		/// </summary>
		public bool TrackServer
		{
			get
			{
				if (Servers != null && Servers.Length > 0 && !IsFreemium)
				{
					return true;
				}
				return false;
			}
		}

		public bool EnableDineIn
		{
			get
			{
				return !DisableDineIn;
			}
		}

		/// <summary>
		/// True only in resto mode, when bills are not taken before the meal and the plan is not
		/// basic. For example, RestoMode true, BillBeforeMeal false and PlanTypeId "B" gives false.
		/// </summary>
		public bool RestoModeNotBillBeforeMeal
		{
			get
			{
				return RestoMode && BillBeforeMeal == false && IsNotBasic;
			}
		}

		public bool RestoModeNotBasic
		{
			get
			{
				return RestoMode && IsNotBasic;
			}
		}

		public bool IsNotRestoMode
		{
			get
			{
				return !RestoMode;
			}
		}

		/// <summary>
		/// Null-safe: a null PlanTypeId gives false, so IsNotBasic is true for stores without a
		/// plan code, and only exactly "B" counts as basic.
		/// </summary>
		public bool IsBasic
		{
			get
			{
				return PlanTypeId != null && PlanTypeId.Equals("B");
			}
		}

		public bool IsNotBasic
		{
			get
			{
				return !IsBasic;
			}
		}

		public bool IsFranchisee
		{
			get
			{
				return this.Franchisee != null;
			}
		}

		/// <summary>
		/// Parses Expiry with the exact pattern yyyy-MM-dd in the invariant culture, giving a time
		/// of midnight. Null, empty or differently formatted text is caught and yields null instead
		/// of an exception.
		/// </summary>
		public DateTime? ExpiryDate
		{
			get
			{
				try
				{
					return DateTime.ParseExact(Expiry, "yyyy-MM-dd", CultureInfo.InvariantCulture);
				}
				catch
				{
					return null;
				}
			}
		}
		/// <summary>
		/// Same parsing as ExpiryDate, applied to CurrentDate; it also yields null on any failure.
		/// Each read parses the string again.
		/// </summary>
		public DateTime? ServerDate
		{
			get
			{
				try
				{
					return DateTime.ParseExact(CurrentDate, "yyyy-MM-dd", CultureInfo.InvariantCulture);
				}
				catch
				{
					return null;
				}
			}
		}
		/// <summary>
		/// Null when either date fails to parse. Both dates fall at midnight, so the subtraction
		/// gives whole days: an expiry three days after the server date gives 3, the same day gives
		/// 0, and an expiry that has passed gives a negative count.
		/// </summary>
		public int? ExpiryDays
		{
			get
			{
				if (ExpiryDate == null) return null;
				if (ServerDate == null) return null;

				return (int)(ExpiryDate.Value - ServerDate.Value).TotalDays;
			}
		}
		/// <summary>
		/// Three states: null when the day count is unknown, true for 1 through 7 days left, and
		/// false otherwise, including 0, negative counts and anything above 7.
		/// </summary>
		public bool? ExpiryWarning
		{
			get
			{
				int? expirydays = ExpiryDays;

				if (expirydays == null) return null;
				if (expirydays >= 1 && expirydays <= 7) return true;

				return false;
			}
		}

		/// <summary>
		/// Finds the first cashier whose Id equals user.Id in the deserialized Cashiers list. Roles
		/// PO, SP and OW are not staff, and any other role is. This set differs from the one in
		/// IsSupervisor, which has AS where this has PO, so an AS user is both a supervisor and
		/// staff.
		/// </summary>
		public bool IsStaff(User user)
		{
			var c = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Cashier>>(Cashiers).Where(x => x.Id == user.Id).FirstOrDefault();
			if (c == null) return true; // not cashier on outlet, but still can changes outlet.
			return c.RoleId == "PO" || c.RoleId == "SP" || c.RoleId == "OW" ? false : true;
		}

		[DataMember(Name = "pos_sync_customer_mode")]
		[JsonProperty("pos_sync_customer_mode")]
		public bool PosSyncCustomerMode { set; get; }

		/// <summary>
		/// When this is false, BackdateValidation returns an empty result without looking at the
		/// date.
		/// </summary>
		[DataMember(Name = "disable_backdate")]
		[JsonProperty("disable_backdate")]
		public bool DisableBackdate { set; get; }

		/// <summary>
		/// Lets OfflineValidation pass outright, and lets BackdateValidation pass when no server
		/// date is available.
		/// </summary>
		[DataMember(Name = "pos_offline_sales")]
		[JsonProperty("pos_offline_sales")]
		public bool PosOfflineSales { set; get; }

		[DataMember(Name = "state_timezone")]
		[JsonProperty("state_timezone")]
		public string StateTimezone { set; get; }

		/// <summary>
		/// The day as yyyy-MM-dd text; ServerDate parses it, and ServerDateTime joins it with
		/// CurrentTime.
		/// </summary>
		[DataMember(Name = "current_date")]
		[JsonProperty("current_date")]
		public string CurrentDate { set; get; }

		[DataMember(Name = "current_time")]
		[JsonProperty("current_time")]
		public string CurrentTime { set; get; }

		/// <summary>
		/// Joins date and time with one space and parses the pair as yyyy-MM-dd HH:mm:ss. Unlike
		/// ServerDate there is no catch here, so both parts must be present and match the pattern,
		/// or ParseExact throws FormatException.
		/// </summary>
		public DateTime ServerDateTime
		{
			get
			{
				var dateTime = String.Format("{0} {1}", CurrentDate, CurrentTime);
				var dateTimeFormat = "yyyy-MM-dd HH:mm:ss";
				return DateTime.ParseExact(dateTime, dateTimeFormat, CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// Returns a new PaymentValidation on every path. A message is set only when offline sales
		/// are not allowed and no server date is given. Any non-null date passes, since only its
		/// presence is checked.
		/// </summary>
		public PaymentValidation OfflineValidation(DateTime? serverdate_)
		{
			var validation = new PaymentValidation();

			if (PosOfflineSales)
			{
				return validation;
			}

			if (serverdate_ == null)
			{
				validation.Message = "Offline mode blocked!";
				return validation;
			}

			return validation;
		}

		/// <summary>
		/// Checks run in a fixed order: setting off, then a missing server date, then the day
		/// comparison. With no date, stores that allow offline sales pass, and all others get a No
		/// Connection message.
		/// </summary>
		public PaymentValidation BackdateValidation(DateTime? serverdate_)
		{
			var validation = new PaymentValidation();

			if (!DisableBackdate)
			{
				return validation;
			}

			if (serverdate_ == null)
			{
				if (PosOfflineSales)
				{
					return validation;
				}
				else
				{
					validation.Message = "No Connection";
					return validation;
				}
			}

			// Compare Dates and Time Zone
			var pcDateLabel = string.Format("{0} (Windows PC)", DateTime.Now.ToString("dd/MM/yy"));
			// Both labels use dd/MM/yy. In a custom format the / character is the current
			// culture's date separator, so the shown text follows the PC's culture.
			var serverDateLabel = string.Format("{0} (Eldeza Server)", serverdate_.Value.ToString("dd/MM/yy"));

			// Only the calendar day is compared, not the time: a server date on the same day as
			// the local clock passes at any hour, while a difference of one day sets the message.
			if (serverdate_.Value.Date != DateTime.Now.Date)
			{
				// The resource string receives a line break as argument 0 and the PC and server
				// labels as arguments 1 and 2. This is the only path that sets Popup.
				validation.Message = string.Format(MelbeZa.Properties.Resources.paymentblock_timezone, "\r\n", pcDateLabel, serverDateLabel);
				validation.Popup = true;
				return validation;
			}

			return validation;
		}

		/// <summary>
		/// Builds the ordered list for payments: the offline result first, then the backdate result
		/// only when the offline one is not blocked. The list therefore holds one item or two.
		/// </summary>
		public List<PaymentValidation> PaymentValidationList(DateTime? sdate_)
		{
			var list = new List<PaymentValidation>();
			var paymentblock = OfflineValidation(sdate_);
			list.Add(paymentblock);


			if (paymentblock.IsBlocked)
			{
				return list;
			}

			list.Add(BackdateValidation(sdate_));

			return list;
		}

		/// <summary>
		/// Runs only the offline check and always returns a one-item list; the backdate rules are
		/// not applied here.
		/// </summary>
		public List<PaymentValidation> ActionValidationList(DateTime? sdate_)
		{
			var list = new List<PaymentValidation>();
			list.Add(OfflineValidation(sdate_));
			return list;
		}

		[DataMember(Name = "pass_key_for_draft_unpaid")]
		[JsonProperty("pass_key_for_draft_unpaid")]
		public bool PassKeyForDraftUnpaid { set; get; }

		[DataMember(Name = "pass_key_unpaid")]
		[JsonProperty("pass_key_unpaid")]
		public string PassKeyUnpaid { set; get; }

		/// <summary>
		/// Same supervisor exemption as IsPassKeyRequired, written as an early return, applied to
		/// PassKeyForDraftUnpaid.
		/// </summary>
		public bool IsPassKeyUnpaidRequired
		{
			get
			{
				if (IsSupervisor) return false;
				return PassKeyForDraftUnpaid;
			}
		}

		/// <summary>
		/// Setting this flag changes what ServiceChargeRate returns without altering the stored
		/// rate.
		/// </summary>
		[DataMember(Name = "price_service_charge_included")]
		[JsonProperty("price_service_charge_included")]
		public bool PriceServiceChargeIncluded { set; get; }

		/// <summary>
		/// Returns the raw stored rate and ignores PriceServiceChargeIncluded: with a raw rate of 5
		/// and the flag set, this reads 5 while ServiceChargeRate reads 0. With no attributes, it
		/// is not serialized.
		/// </summary>
		public decimal ServiceChargeNoFlag
		{
			get
			{
				return serviceChargeRate;
			}
		}

	}
}
