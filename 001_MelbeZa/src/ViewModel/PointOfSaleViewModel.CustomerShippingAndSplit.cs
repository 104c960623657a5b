/*
 * Handles the customer, shipping, order-splitting, held-order payment and payment-mode commands of
 * the point-of-sale view model. Saving and deleting a customer posts form fields to a remote API
 * with a bearer token, stores the returned customer through DataAccess and reloads the customer
 * list. Shipping runs dialog by dialog: the form is prefilled from the order or its customer,
 * saving it writes the address to the order, and then either a manual cost form or tariff loading
 * follows; applying a cost removes redeemed points. Splitting and combining orders go through
 * DataAccess and end by reloading held orders and refreshing the order view. Most dialogs are
 * shown by setting MainViewModel.DialogView with this view model as DataContext before opening it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Newtonsoft.Json;
using MelbeZa.Data;
using MelbeZa.Helper;
using MelbeZa.Model;
using MelbeZa.Model.db;
using MelbeZa.Properties;
using RestSharp;
namespace MelbeZa.ViewModel
{
	public partial class PointOfSaleViewModel : ViewModelBase, EDCDelegate
	{
		/// <summary>
		/// Checks the required fields in order and stops at the first missing one with the inline
		/// customer confirm message. Because the method is async void, every failure is caught in
		/// this method and shown with showError.
		/// </summary>
		private async void SaveCustomer(object parameter)
		{
			try
			{
				if (CustomerName == null || CustomerName.Length == 0)
				{
					ShowConfirmCustomer(string.Format(Resources.field_required, Resources.name));
					return;
				}
				// Gender counts as missing when nothing is selected or the selected entry has an
				// empty Code.
				if (Store.MandatoryGender && (SelCustomerGender == null || SelCustomerGender.Code.Length == 0))
				{
					ShowConfirmCustomer(string.Format(Resources.field_required, Resources.gender));
					return;
				}
				if (Store.MandatoryPhone && (CustomerPhone == null || CustomerPhone.Length == 0))
				{
					ShowConfirmCustomer(string.Format(Resources.field_required, Resources.phone));
					return;
				}
				// Click-away closing is turned off while the request is in flight and turned back
				// on once the await returns.
				base.MainViewModel.IsDialogCloseOnClickAway = false;
				IsSavingCustomer = true;
				LoadingText = Resources.saving_customer_;
				// Every selection left empty is sent as 0, or as null for the country, so
				// customerId stays 0 when no customer is selected.
				long customerId = 0L;
				long customerTypeId = 0L;
				string countryId = null;
				int stateId = 0;
				int cityId = 0;
				int subdistrictId = 0;
				string extra = "";
				if (SelCustomer != null)
				{
					customerId = SelCustomer.Id;
				}
				if (SelCustomerType != null)
				{
					customerTypeId = SelCustomerType.Id;
				}
				if (SelCountry != null)
				{
					countryId = SelCountry.Id;
				}
				if (SelState != null)
				{
					stateId = SelState.Id;
				}
				if (SelCity != null)
				{
					cityId = SelCity.Id;
				}
				if (SelSubdistrict != null)
				{
					subdistrictId = SelSubdistrict.Id;
				}
				// The member number is never sent as null. A value holding the fixed link prefix
				// has that prefix removed, so a scanned link leaves only the text that followed
				// it.
				if (CustomerMemberNo == null)
				{
					CustomerMemberNo = "";
				}
				else if (CustomerMemberNo.Contains("https://wa.me/qr/"))
				{
					CustomerMemberNo = CustomerMemberNo.Replace("https://wa.me/qr/", "");
				}
				// Gender is not sent as its own parameter; it travels inside the JSON held in the
				// extra field.
				extra = JsonConvert.SerializeObject(new CustomerExtra
				{
					Gender = SelCustomerGender
				});
				RestClient restClient = new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));
				RestRequest restRequest = new RestRequest(GlobalVars.GetApiUrlPathV4("customer/store"), Method.POST);
				restRequest.AddHeader("authorization", "Bearer " + DataAccess.Instance.Token.AccessToken);
				restRequest.AddParameter("uid", User.Id);
				restRequest.AddParameter("id", customerId);
				restRequest.AddParameter("customer_type_id", customerTypeId);
				restRequest.AddParameter("name", CustomerName);
				restRequest.AddParameter("extra", extra);
				restRequest.AddParameter("code", CustomerMemberNo);
				restRequest.AddParameter("email", CustomerEmail);
				restRequest.AddParameter("phone", CustomerPhone);
				restRequest.AddParameter("address", CustomerAddress);
				restRequest.AddParameter("postal_code", CustomerPostalCode);
				restRequest.AddParameter("country_id", countryId);
				restRequest.AddParameter("state_id", stateId);
				restRequest.AddParameter("city_id", cityId);
				restRequest.AddParameter("subdistrict_id", subdistrictId);
				restRequest.AddParameter("notes", CustomerNotes);
				// The date of birth is formatted as year-month-day, so 5 March 1990 is sent as
				// "1990-03-05".
				restRequest.AddParameter("dob", CustomerDOB.ToString("yyyy-MM-dd"));
				restRequest.AddParameter("device_id", MacAddress.GetPCUniqueNo());
				IRestResponse<Customer> response = await restClient.ExecuteTaskAsync<Customer>(restRequest, default(CancellationToken));
				base.MainViewModel.IsDialogCloseOnClickAway = true;
				IsSavingCustomer = false;
				// With no deserialized data, the transport error message is shown if there was an
				// exception, otherwise a generic connection error. Data that carries a non-empty
				// Error shows the server's message instead. In both cases the dialog stays open.
				if (response.Data == null)
				{
					if (response.ErrorException != null)
					{
						showError(response.ErrorMessage);
					}
					else
					{
						showError(Resources.error_connect_to_server);
					}
					return;
				}
				if (response.Data.Error != null && response.Data.Error.Length > 0)
				{
					showError(response.Data.Error);
					return;
				}
				// On success the dialog is closed, the returned customer is stored locally and the
				// list is reloaded. The saved customer is selected only when the local save
				// returns one.
				base.MainViewModel.IsDialogOpen = false;
				Customer customer = DataAccess.Instance.SaveCustomer(response.Data);
				LoadCustomers(forceReload: true);
				if (customer != null)
				{
					SelectCustomer(customer);
				}
			}
			catch (Exception ex)
			{
				showError(ex.Message);
			}
		}

		/// <summary>
		/// Deletes SelCustomer, which DeleteCustomer sets before the confirmation, behind a loading
		/// dialog that click-away cannot close. The customer record returned by the server is
		/// passed to SaveCustomer, and the list is reloaded together with member avatars.
		/// </summary>
		private async void ProceedDeleteCustomer()
		{
			try
			{
				LoadingText = Resources.deleting_customer_;
				base.MainViewModel.DialogView = new LoadingDialogView
				{
					DataContext = this
				};
				base.MainViewModel.IsDialogCloseOnClickAway = false;
				base.MainViewModel.IsDialogOpen = true;
				RestClient restClient = new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));
				RestRequest restRequest = new RestRequest(GlobalVars.GetApiUrlPathV4("customer/remove"), Method.POST);
				restRequest.AddHeader("authorization", "Bearer " + DataAccess.Instance.Token.AccessToken);
				restRequest.AddParameter("uid", User.Id);
				restRequest.AddParameter("id", SelCustomer.Id);
				restRequest.AddParameter("device_id", MacAddress.GetPCUniqueNo());
				IRestResponse<Customer> response = await restClient.ExecuteTaskAsync<Customer>(restRequest, default(CancellationToken));
				base.MainViewModel.IsDialogOpen = false;
				if (response.Data == null)
				{
					if (response.ErrorException != null)
					{
						showError(response.ErrorMessage);
					}
					else
					{
						showError(Resources.error_connect_to_server);
					}
					return;
				}
				if (response.Data.Error != null && response.Data.Error.Length > 0)
				{
					showError(response.Data.Error);
					return;
				}
				DataAccess.Instance.SaveCustomer(response.Data);
				LoadCustomers(forceReload: true, forceToLoadMemberAvatar: true);
			}
			catch (Exception ex)
			{
				showError(ex.Message);
			}
		}

		/// <summary>
		/// A Customer parameter becomes SelCustomer and may require the supervisor PIN first. A
		/// bool parameter skips both steps and goes straight to the confirmation, using the
		/// SelCustomer already set.
		/// </summary>
		private void DeleteCustomer(object parameter)
		{
			if (!(parameter is bool))
			{
				SelCustomer = (Customer)parameter;
				if (Store.IsCustomerPassKeyRequired)
				{
					ShowSupervisorPINDialog(TAG_SPV_PIN_DELETE_CUSTOMER);
					return;
				}
			}
			// The tag tells the shared confirmation handler which action the answer belongs to.
			ShowConfirmationDialog(TAG_CONFIRM_DELETE_CUSTOMER, Resources.delete_customer, Resources.confirm_delete_customer_);
		}

		/// <summary>
		/// Shows a message inside the customer form instead of replacing the dialog, so the values
		/// already typed stay in place.
		/// </summary>
		private void ShowConfirmCustomer(string msgstr)
		{
			ConfirmText = msgstr;
			IsConfirmCustomer = true;
		}

		private void CloseConfirmCustomer(object parameter)
		{
			IsConfirmCustomer = false;
		}

		/// <summary>
		/// Does nothing without an order. A missing country is an error. A missing subdistrict only
		/// asks for confirmation under its own tag, and other gaps in the location go through
		/// unchecked.
		/// </summary>
		private void SaveShippingInfo(object parameter)
		{
			if (SalesOrder != null)
			{
				if (SelCountry == null)
				{
					showError(string.Format(Resources.field_required, Resources.country));
				}
				else if (SelSubdistrict == null)
				{
					ShowConfirmationDialog(TAG_CONFIRM_SAVE_SHIPPING_INFO, Resources.warning, Resources.warning_subdistrict_is_not_set_);
				}
				else
				{
					ProceedShippingInfo();
				}
			}
		}

		/// <summary>
		/// Gathers the id and name of each location level, leaving 0 or null for levels not chosen,
		/// and writes them with the recipient and dropship fields to the order. The returned order
		/// replaces SalesOrder before the cost step.
		/// </summary>
		private void ProceedShippingInfo()
		{
			try
			{
				string countryId = null;
				string countryName = null;
				int stateId = 0;
				string stateName = null;
				int cityId = 0;
				string cityName = null;
				int subdistrictId = 0;
				string subdistrictName = null;
				if (SelCountry != null)
				{
					countryId = SelCountry.Id;
					countryName = SelCountry.Name;
				}
				if (SelState != null)
				{
					stateId = SelState.Id;
					stateName = SelState.Name;
				}
				if (SelCity != null)
				{
					cityId = SelCity.Id;
					cityName = SelCity.Name;
				}
				if (SelSubdistrict != null)
				{
					subdistrictId = SelSubdistrict.Id;
					subdistrictName = SelSubdistrict.Name;
				}
				SalesOrder = DataAccess.Instance.UpdateShippingInfo(SalesOrder, ShippingTo, ShippingPhone, ShippingAddress, ShippingPostalCode, countryId, countryName, stateId, stateName, cityId, cityName, subdistrictId, subdistrictName, DropshipSenderName, DropshipStoreName, DropshipPhone);
				RefreshOrderView(syncFS: true);
				base.MainViewModel.IsDialogOpen = false;
				// Calculation mode id 0 means a manually entered cost: the amount is reset to zero
				// and the amount form opens. Any other mode loads courier tariffs.
				if (SelShippingCostCalculationMode.Id == 0L)
				{
					ShippingCostFormAmount = default(decimal);
					base.MainViewModel.DialogView = new ShippingAmountFormDialogView
					{
						DataContext = this
					};
					base.MainViewModel.IsDialogCloseOnClickAway = true;
					base.MainViewModel.IsDialogOpen = true;
				}
				else
				{
					LoadShippingTarif();
				}
			}
			catch (Exception ex)
			{
				showError(ex.Message);
			}
		}

		/// <summary>
		/// Applies the manually entered amount with no courier and no service type. Any redeemed
		/// points are removed after the cost changes, and the order view is refreshed.
		/// </summary>
		private void SaveShippingCost(object parameter)
		{
			try
			{
				base.MainViewModel.IsDialogOpen = false;
				SalesOrder = DataAccess.Instance.UpdateShippingCost(Store, SalesOrder, null, null, ShippingCostFormAmount);
				if (SalesOrder.RedeemedPoints > 0m)
				{
					SalesOrder = DataAccess.Instance.RemoveRedeemPoints(Store, SalesOrder);
				}
				RefreshOrderView(syncFS: true);
			}
			catch (Exception ex)
			{
				showError(ex.Message);
			}
		}

		/// <summary>
		/// A non-null parameter replaces the selected tariff, while null keeps the previous
		/// selection. The dialog closes even when no tariff is selected, and in that case the order
		/// is left unchanged.
		/// </summary>
		private void SelectShippingTariff(object parameter)
		{
			try
			{
				if (parameter != null)
				{
					SelShippingTariff = (ShippingTariff)parameter;
				}
				base.MainViewModel.IsDialogOpen = false;
				if (SelShippingTariff != null)
				{
					// The tariff's courier id, service type and total tariff are written to the
					// order as its shipping cost.
					SalesOrder = DataAccess.Instance.UpdateShippingCost(Store, SalesOrder, SelShippingTariff.CourierId, SelShippingTariff.Type, SelShippingTariff.TotalTariff);
					if (SalesOrder.RedeemedPoints > 0m)
					{
						SalesOrder = DataAccess.Instance.RemoveRedeemPoints(Store, SalesOrder);
					}
					RefreshOrderView(syncFS: true);
				}
			}
			catch (Exception ex)
			{
				showError(ex.Message);
			}
		}

		/// <summary>
		/// Shipping needs an order with a customer; otherwise a confirmation tagged for customer
		/// selection is shown instead.
		/// </summary>
		private void ShowShippingCostDialog(object parameter)
		{
			try
			{
				if (SalesOrder == null || SalesOrder.CustomerId == 0L)
				{
					ShowConfirmationDialog(TAG_CONFIRM_SELECT_CUSTOMER_FOR_SHIPPING, Resources.no_customer_selected, Resources.info_select_customer_before_shipping);
					return;
				}
				Customer customerById = DataAccess.Instance.GetCustomerById(SalesOrder.CustomerId);
				// Fields are copied from the order first. When the order has no recipient name,
				// the name, phone, address and postal code come from the customer, while the
				// dropship fields keep the order's values.
				ShippingTo = SalesOrder.ShippingTo;
				ShippingPhone = SalesOrder.ShippingPhone;
				ShippingAddress = SalesOrder.ShippingAddress;
				ShippingPostalCode = SalesOrder.ShippingPostalCode;
				DropshipSenderName = SalesOrder.DropshipSenderName;
				DropshipStoreName = SalesOrder.DropshipStoreName;
				DropshipPhone = SalesOrder.DropshipContactPhone;
				if (ShippingTo == null || ShippingTo.Length == 0)
				{
					ShippingTo = customerById.Name;
					ShippingPhone = customerById.Phone;
					ShippingAddress = customerById.Address;
					ShippingPostalCode = customerById.PostalCode;
				}
				// Selections are cleared and the calculation mode is reset to the first entry
				// before the countries are refreshed.
				SelCountry = null;
				SelState = null;
				SelCity = null;
				SelSubdistrict = null;
				base.MainViewModel.DialogView = new ShippingFormDialogView
				{
					DataContext = this
				};
				base.MainViewModel.IsDialogCloseOnClickAway = true;
				base.MainViewModel.IsDialogOpen = true;
				SelShippingCostCalculationMode = ShippingCostCalculationModes[0];
				RefreshCountries(syncFS: true);
				// Queued at Background priority, so it runs after dispatcher work of higher
				// priority, such as the opened dialog's layout. The lists are read only at that
				// point. An order with no shipping country id takes all four levels from the
				// customer; otherwise all four come from the order, so the country id decides the
				// source for every level.
				Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)delegate
				{
					if (Countries != null && SalesOrder != null)
					{
						if (SalesOrder.ShippingCountryId == null || SalesOrder.ShippingCountryId.Length == 0)
						{
							SelCountry = Countries.Where((Country X) => X.Id.Equals(customerById.CountryId)).FirstOrDefault();
						}
						else
						{
							SelCountry = Countries.Where((Country X) => X.Id.Equals(SalesOrder.ShippingCountryId)).FirstOrDefault();
						}
					}
					if (States != null && SalesOrder != null)
					{
						if (SalesOrder.ShippingCountryId == null || SalesOrder.ShippingCountryId.Length == 0)
						{
							SelState = States.Where((State X) => X.Id == customerById.StateId).FirstOrDefault();
						}
						else
						{
							SelState = States.Where((State X) => X.Id == SalesOrder.ShippingStateId).FirstOrDefault();
						}
					}
					if (Cities != null && SalesOrder != null)
					{
						if (SalesOrder.ShippingCountryId == null || SalesOrder.ShippingCountryId.Length == 0)
						{
							SelCity = Cities.Where((City X) => X.Id == customerById.CityId).FirstOrDefault();
						}
						else
						{
							SelCity = Cities.Where((City X) => X.Id == SalesOrder.ShippingCityId).FirstOrDefault();
						}
					}
					if (Subdistricts != null && SalesOrder != null)
					{
						if (SalesOrder.ShippingCountryId == null || SalesOrder.ShippingCountryId.Length == 0)
						{
							SelSubdistrict = Subdistricts.Where((Subdistrict X) => X.Id == customerById.SubdistrictId).FirstOrDefault();
						}
						else
						{
							SelSubdistrict = Subdistricts.Where((Subdistrict X) => X.Id == SalesOrder.ShippingSubdistrictId).FirstOrDefault();
						}
					}
				});
			}
			catch (Exception ex)
			{
				showError(ex.Message);
			}
		}

		/// <summary>
		/// Builds one row per active item with a chosen quantity of 0. The options run in whole
		/// steps from 0 up to Qty, so Qty 3 gives 0,1,2,3 and Qty 2.5 gives 0,1,2.
		/// </summary>
		private void ShowSplitItemsDialog(object parameter)
		{
			SplitOrderItems.Clear();
			foreach (SalesOrderItem activeOrderItem in SalesOrder.ActiveOrderItems)
			{
				// The title uses FQty and adds the variant name in parentheses when there is one,
				// for example "2x Tea (Large)".
				string title = $"{activeOrderItem.FQty}x {activeOrderItem.ItemName}";
				if (activeOrderItem.ItemVariantName != null && activeOrderItem.ItemVariantName.Length > 0)
				{
					title = $"{activeOrderItem.FQty}x {activeOrderItem.ItemName} ({activeOrderItem.ItemVariantName})";
				}
				IList<decimal> qtyOptions = new List<decimal>();
				for (int i = 0; i <= activeOrderItem.Qty; i++)
				{
					qtyOptions.Add(i);
				}
				SplitOrderItems.Add(new SplitOrderItemDTO
				{
					Title = title,
					Qty = 0m,
					MaxQty = activeOrderItem.Qty,
					QtyOptions = qtyOptions,
					SalesOrderItem = activeOrderItem
				});
			}
			base.MainViewModel.DialogView = new SplitOrderItemsDialogView
			{
				DataContext = this
			};
			base.MainViewModel.IsDialogCloseOnClickAway = true;
			base.MainViewModel.IsDialogOpen = true;
		}

		/// <summary>
		/// Sends every row, including rows left at 0, and the returned order becomes the current
		/// one. Held orders are reloaded so their list reflects the split.
		/// </summary>
		private void ProceedSplitOrderItems(object parameter)
		{
			try
			{
				base.MainViewModel.IsDialogOpen = false;
				SalesOrder = DataAccess.Instance.SplitOrderItems(Store, User, MacAddress.GetPCUniqueNo(), SalesOrder, SplitOrderItems.ToList());
				LoadHeldOrders();
				RefreshOrderView(syncFS: false);
				CloseOrderItemView(null);
			}
			catch (Exception ex)
			{
				showError(ex.Message);
			}
		}

		/// <summary>
		/// Offers whole quantities from 1 up to the item's Qty and preselects 1. When Qty is below
		/// 1 the list is empty and SplitQty keeps its previous value.
		/// </summary>
		private void ShowSplitQtyFormDialog(object parameter)
		{
			ListSplitQtyOptions.Clear();
			for (int i = 1; i <= SalesOrderItem.Qty; i++)
			{
				ListSplitQtyOptions.Add(i);
			}
			if (ListSplitQtyOptions.Count > 0)
			{
				SplitQty = ListSplitQtyOptions[0].ToString();
			}
			base.MainViewModel.DialogView = new SplitQtyFormDialogView
			{
				DataContext = this
			};
			base.MainViewModel.IsDialogCloseOnClickAway = true;
			base.MainViewModel.IsDialogOpen = true;
		}

		/// <summary>
		/// The first entry has only a title and no SalesOrder; SelectSplitTargetOrder reads that as
		/// a request for a new order. The held orders follow it.
		/// </summary>
		private void ShowSplitTargetOrderDialog(object parameter)
		{
			SelSplitTargetOrder = null;
			SplitTargetOrders.Clear();
			SplitTargetOrders.Add(new HeldOrderDTO
			{
				Title = $"[{Resources.new_order}]"
			});
			foreach (HeldOrderDTO heldOrder in HeldOrders)
			{
				SplitTargetOrders.Add(heldOrder);
			}
			base.MainViewModel.DialogView = new SplitTargetOrderDialogView
			{
				DataContext = this
			};
			base.MainViewModel.IsDialogCloseOnClickAway = true;
			base.MainViewModel.IsDialogOpen = true;
		}

		/// <summary>
		/// A null parameter falls back to the current selection, and with none the method returns
		/// with the dialog still open.
		/// </summary>
		private void SelectSplitTargetOrder(object parameter)
		{
			try
			{
				if (parameter != null)
				{
					SelSplitTargetOrder = (HeldOrderDTO)parameter;
				}
				if (SelSplitTargetOrder == null)
				{
					return;
				}
				IsNewTargetOrder = false;
				// For a new target, a fresh order is created and given the source order's
				// customer, remark, table and guest count. An existing target is reloaded by its
				// id.
				if (SelSplitTargetOrder.SalesOrder == null)
				{
					IsNewTargetOrder = true;
					TargetOrder = DataAccess.Instance.CreateSalesOrder(Store, User, MacAddress.GetPCUniqueNo());
					TargetOrder.CustomerId = SalesOrder.CustomerId;
					TargetOrder.CustomerCode = SalesOrder.CustomerCode;
					TargetOrder.CustomerName = SalesOrder.CustomerName;
					TargetOrder.CustomerTypeId = SalesOrder.CustomerTypeId;
					TargetOrder.CustomerTypeName = SalesOrder.CustomerTypeName;
					TargetOrder.Remark = SalesOrder.Remark;
					TargetOrder.TableNo = SalesOrder.TableNo;
					TargetOrder.TotalGuest = SalesOrder.TotalGuest;
				}
				else
				{
					TargetOrder = DataAccess.Instance.GetSalesOrderById(SelSplitTargetOrder.SalesOrder.Id);
				}
				base.MainViewModel.IsDialogOpen = false;
				// A target with no customer, no table and no remark first asks for a remark in a
				// form that click-away cannot close, and the split waits until then. Otherwise the
				// split runs directly.
				if ((TargetOrder.CustomerId == 0L && (TargetOrder.TableNo == null || TargetOrder.TableNo.Length == 0) && (TargetOrder.Remark == null || TargetOrder.Remark.Length == 0)) ? true : false)
				{
					base.MainViewModel.DialogView = new TargetOrderRemarkFormDialogView
					{
						DataContext = this
					};
					base.MainViewModel.IsDialogCloseOnClickAway = false;
					base.MainViewModel.IsDialogOpen = true;
					return;
				}
				// SplitQty is parsed with NumberFormat, and an empty remark is passed. Afterwards
				// held orders are reloaded, item discount vouchers are checked silently and the
				// view is refreshed.
				SalesOrder = DataAccess.Instance.SplitOrderItem(Store, User, MacAddress.GetPCUniqueNo(), SalesOrder, SalesOrderItem, NumberFormat.ToDecimal(SplitQty), TargetOrder, "", IsNewTargetOrder);
				LoadHeldOrders();
				ValidItemDiscountVouchers(silent: true);
				RefreshOrderView(syncFS: false);
				CloseOrderItemView(null);
			}
			catch (Exception ex)
			{
				showError(ex.Message);
			}
		}

		/// <summary>
		/// Collects the ticked held orders. Without a local server each one is reloaded from local
		/// storage by id; with a local server the held entry's own order object is used. With none
		/// ticked it returns and the dialog stays open.
		/// </summary>
		private void SelectPayHeldOrdersByTable(object parameter)
		{
			try
			{
				StoreInfo storeInfo = StoreInfo;
				List<SalesOrder> selectedOrders = new List<SalesOrder>();
				foreach (HeldOrderDTO heldOrder in HeldOrdersByTable)
				{
					if (!heldOrder.IsSelected)
					{
						continue;
					}
					if (!storeInfo.LocalServerActivated)
					{
						SalesOrder storedOrder = DataAccess.Instance.GetSalesOrderById(heldOrder.SalesOrder.Id);
						selectedOrders.Add(storedOrder);
					}
					else
					{
						selectedOrders.Add(heldOrder.SalesOrder);
					}
				}
				if (selectedOrders.Count == 0)
				{
					return;
				}
				base.MainViewModel.IsDialogOpen = false;
				CloseRestoLayoutView(null);
				if (selectedOrders.Count == 1)
				{
					// With a local server, a local copy that already has a payment mode stops with
					// an error, and any other local copy is deleted. Pessimistic mode then hands
					// the order to AckLoadedOrder and stops here. Otherwise the order is saved
					// from the local server, and a result already paid is cleared.
					if (storeInfo.LocalServerActivated)
					{
						SalesOrder localOrder = DataAccess.Instance.GetSalesOrderById(selectedOrders[0].Id);
						if (localOrder != null && localOrder.PaymentModeId > 0)
						{
							showError($"{localOrder.OrderNo} - {Resources.error_local_order_has_been_paid}");
							return;
						}
						if (localOrder != null)
						{
							DataAccess.Instance.DeleteSalesOrder(localOrder);
						}
						if (Store.RestoPessimisticOrder)
						{
							AckLoadedOrder(selectedOrders[0]);
							return;
						}
						SalesOrder = DataAccess.Instance.SaveSalesOrderFromLocal(Store, User, MacAddress.GetPCUniqueNo(), selectedOrders[0]);
						if (SalesOrder != null && SalesOrder.IsPaid)
						{
							SalesOrder = null;
						}
					}
					else
					{
						SalesOrder = selectedOrders[0];
					}
					RefreshOrderView(syncFS: true);
					// Customer points are loaded when the store uses them; deposit is loaded only
					// when points are off.
					if (Store.WithLpoint)
					{
						LoadCustomerPoints(true);
					}
					else if (Store.DepositActivated)
					{
						LoadCustomerDeposit(null);
					}
				}
				else if (storeInfo.LocalServerActivated)
				{
					// Orders whose remark holds the marker go to the front through Insert(0),
					// which reverses their order among themselves. Selected A, M1, B, M2 become
					// M2, M1, A, B.
					List<SalesOrder> orderedOrders = new List<SalesOrder>();
					foreach (SalesOrder order in selectedOrders)
					{
						if (order.Remark != null && order.Remark.Contains("OL-DINE-IN"))
						{
							orderedOrders.Insert(0, order);
						}
						else
						{
							orderedOrders.Add(order);
						}
					}
					// The first local copy that is already paid aborts with an error. Local copies
					// of orders earlier in the loop have already been deleted by then, and nothing
					// is passed on.
					foreach (SalesOrder order in orderedOrders)
					{
						SalesOrder localOrder = DataAccess.Instance.GetSalesOrderById(order.Id);
						if (localOrder != null && localOrder.PaymentModeId > 0)
						{
							showError($"{localOrder.OrderNo} - {Resources.error_local_order_has_been_paid}");
							return;
						}
						if (localOrder != null)
						{
							DataAccess.Instance.DeleteSalesOrder(localOrder);
						}
					}
					PayAndCombineToKitchen(orderedOrders);
				}
				else
				{
					// Without a local server the orders are sorted the same way, merged through
					// CombineOrders with the merge remark, and vouchers are checked with messages
					// shown.
					List<SalesOrder> combinedOrders = new List<SalesOrder>();
					foreach (SalesOrder order in selectedOrders)
					{
						if (order.Remark != null && order.Remark.Contains("OL-DINE-IN"))
						{
							combinedOrders.Insert(0, order);
						}
						else
						{
							combinedOrders.Add(order);
						}
					}
					SalesOrder = DataAccess.Instance.CombineOrders(Store, User, MacAddress.GetPCUniqueNo(), combinedOrders, Resources.merged_into_one_order);
					ValidItemDiscountVouchers(silent: false);
					RefreshOrderView(syncFS: true);
					if (combinedOrders.Count <= 1)
					{
						return;
					}
					// Index 0 is skipped. Only the first marked order from index 1 on is
					// completed, so M2, M1, A, B completes M1 alone.
					for (int index = 1; index < combinedOrders.Count; index++)
					{
						SalesOrder combinedOrder = combinedOrders[index];
						if (combinedOrder.Remark != null && combinedOrder.Remark.Contains("OL-DINE-IN"))
						{
							CompleteCombinedSelfOrder(combinedOrder);
							break;
						}
					}
				}
			}
			catch (Exception ex)
			{
				showError(ex.Message);
			}
		}

		/// <summary>
		/// Deposit top-up orders use the store's top-up list and other orders use the product list.
		/// An empty list assigns PaymentModes itself, unfiltered.
		/// </summary>
		public void FilteringPaymentModes()
		{
			FilteredPaymentModes = new ObservableCollection<PaymentMode>();
			List<long> paymentIds;
			if (SalesOrder.IsDepositItems)
			{
				if (Store.TopupDepositPaymentList.Count == 0)
				{
					FilteredPaymentModes = PaymentModes;
					return;
				}
				paymentIds = Store.TopupDepositPaymentList;
			}
			else
			{
				if (Store.PayProductPaymentList.Count == 0)
				{
					FilteredPaymentModes = PaymentModes;
					return;
				}
				paymentIds = Store.PayProductPaymentList;
			}
			// Modes follow the order of the id list. Ids with no matching mode are skipped, and a
			// repeated id adds the mode twice.
			foreach (long payment_id in paymentIds)
			{
				PaymentMode paymentMode = PaymentModes.Where((PaymentMode x) => x.Id == payment_id).FirstOrDefault();
				if (paymentMode != null)
				{
					FilteredPaymentModes.Add(paymentMode);
				}
			}
			// The mode with payment type "OQ" is appended when the list left it out and
			// PaymentModes contains it.
			if (FilteredPaymentModes.Where((PaymentMode x) => x.PaymentTypeId == "OQ").FirstOrDefault() == null)
			{
				PaymentMode oqPaymentMode = PaymentModes.Where((PaymentMode x) => x.PaymentTypeId == "OQ").FirstOrDefault();
				if (oqPaymentMode != null)
				{
					FilteredPaymentModes.Add(oqPaymentMode);
				}
			}
		}
	}
}
