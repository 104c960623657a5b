/*
 * Backs an inventory screen for the current store: it holds a flat list of product groups and a
 * growing list of inventory rows, and reloads that list when a search, a status filter or a
 * product group is chosen. Each load picks one data query from the selected status string and
 * fetches up to 100 rows, offset by the rows already shown. The rows are queued onto the UI
 * dispatcher in pages of ten. The status string also selects a group: picking a group stores its
 * label there, and the load matches that label back against ProductGroupDTOs.
 */
using MelbeZa.Data;
using MelbeZa.Helper;
using MelbeZa.Model;
using MelbeZa.Model.db;
using MelbeZa.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MelbeZa.ViewModel
{
    public class InventoryViewModel : ViewModelBase
    {
        private string _selInventoryStatus;
        private bool _canLoadMore;
        private ProductGroupDTO _selProductGroupDTO;

        public ObservableCollection<ProductGroupDTO> ProductGroupDTOs { get; set; }
        public ObservableCollection<InventoryDTO> Inventories { get; set; }

        public RelayCommand SearchInventoryCommand { get; set; }
        public RelayCommand SelectInventoryStatusCommand { get; set; }
        public RelayCommand ShowProductGroupDialogCommand { get; set; }
        public RelayCommand SelectProductGroupCommand { get; set; }
        public RelayCommand LoadMoreInventoriesCommand { get; set; }

        public InventoryViewModel(MainWindowViewModel mainViewModel)
        {
            MainViewModel = mainViewModel;
            MessageQueue = mainViewModel.MessageQueue;

            Inventories = new System.Collections.ObjectModel.ObservableCollection<InventoryDTO>();
            ProductGroupDTOs = new System.Collections.ObjectModel.ObservableCollection<ProductGroupDTO>();

            SearchInventoryCommand = new RelayCommand(SearchInventory);
            SelectInventoryStatusCommand = new RelayCommand(SelectInventoryStatus);
            ShowProductGroupDialogCommand = new RelayCommand(ShowProductGroupDialog);
            SelectProductGroupCommand = new RelayCommand(SelectProductGroup);
            LoadMoreInventoriesCommand = new RelayCommand(LoadMoreInventories);

            // Starting on the all-products status makes the first load use the general query.
            SelInventoryStatus = Resources.all_products;
        }

        public void OnResume()
        {
            // Groups are loaded first because the group branch of LoadInventories looks the
            // selected label up in ProductGroupDTOs.
            LoadProductGroups();
            LoadInventories(true);
        }

        public string SelInventoryStatus
        {
            get { return _selInventoryStatus; }
            set { this.MutateVerbose(ref _selInventoryStatus, value, RaisePropertyChanged()); }
        }

        public string SearchText { get; set; }

        /// <summary>
        /// Number of rows added to Inventories per dispatcher callback.
        /// </summary>
        private int PageLimit
        {
            get { return 10; }
        }

        /// <summary>
        /// Rows requested per query; a batch of exactly this size is also what enables loading
        /// more.
        /// </summary>
        private int SqlLimit
        {
            get { return 100; }
        }

        public bool CanLoadMore
        {
            get { return _canLoadMore; }
            set { this.MutateVerbose(ref _canLoadMore, value, RaisePropertyChanged()); }
        }

        public ProductGroupDTO SelProductGroupDTO
        {
            get { return _selProductGroupDTO; }
            set { this.MutateVerbose(ref _selProductGroupDTO, value, RaisePropertyChanged()); }
        }

        internal override void ValidatePassKey()
        {
        }

        /// <summary>
        /// Flattens a two-level hierarchy. A root with active children contributes only its
        /// children, each labelled with the parent's name and icon. A root with no children
        /// contributes itself. The counter gives each added entry the next colour in sequence.
        /// </summary>
        private void LoadProductGroups()
        {
            try
            {
                ProductGroupDTOs.Clear();
                List<ProductGroup> parents = DataAccess.Instance.GetActiveRootProductGroups(Store.Id);
                int i = 0;
                foreach (ProductGroup parent in parents)
                {
                    bool hasChildren = false;
                    List<ProductGroup> children = DataAccess.Instance.GetActiveProductGroupsByParent(Store.Id, parent.Id);
                    if (children.Count > 0)
                    {
                        hasChildren = true;
                        foreach (ProductGroup child in children)
                        {
                            ProductGroupDTOs.Add(new ProductGroupDTO
                            {
                                Id = child.Id,
                                Name = child.Name,
                                ParentName = parent.Name,
                                IconContent = Utility.GetFirstTwoChars(parent.Name),
                                IconBackground = Utility.GetMaterialColor(i++)
                            });
                        }
                    }

                    if (!hasChildren)
                    {
                        ProductGroupDTOs.Add(new ProductGroupDTO
                        {
                            Id = parent.Id,
                            Name = parent.Name,
                            IconContent = Utility.GetFirstTwoChars(parent.Name),
                            IconBackground = Utility.GetMaterialColor(i++)
                        });
                    }
                }

            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        public void LoadMoreInventories(object parameter)
        {
            LoadInventories(false);
        }

        public void LoadInventories(bool refresh)
        {
            try
            {
                // Clearing first makes Inventories.Count zero, so a refresh queries from offset 0;
                // without it the count is the offset of the next batch.
                if (refresh) Inventories.Clear();

                List<InventoryDTO> invList = null;

                // Any non-null SearchText forces the general query, even an empty string, whatever
                // status is selected.
                if (SelInventoryStatus.Equals(Resources.all_products) || SearchText != null)
                {
                    invList = DataAccess.Instance.GetInventories(Store.Id, SearchText, SqlLimit, Inventories.Count);
                }
                else if (SelInventoryStatus.Equals(Resources.stock_warning))
                {
                    invList = DataAccess.Instance.GetInventoriesWarning(Store.Id, SqlLimit, Inventories.Count);
                }
                else if (SelInventoryStatus.Equals(Resources.out_of_stock))
                {
                    invList = DataAccess.Instance.GetInventoriesOutOfStock(Store.Id, SqlLimit, Inventories.Count);
                }
                else if (SelProductGroupDTO != null)
                {
                    foreach (ProductGroupDTO pgDTO in ProductGroupDTOs)
                    {
                        if (SelInventoryStatus.Equals(pgDTO.FParentAndName))
                        {
                            invList = DataAccess.Instance.GetInventoriesByGroup(Store.Id, pgDTO.Id, SqlLimit, Inventories.Count);
                            break;
                        }
                    }
                }

                bool canLoadMore = false;
                if (invList != null)
                {
                    if (invList.Count > 0)
                    {
                        // Rounds up to whole pages: 23 rows give 23 / 10 = 2 with remainder 3, so
                        // 3 pages covering indices 0–9, 10–19 and 20–22.
                        int totalPage = invList.Count / PageLimit;
                        if (invList.Count % PageLimit > 0)
                        {
                            totalPage++;
                        }
                        for (int page = 0; page < totalPage; page++)
                        {
                            // The loading dialog is only shown when the batch spans more than one
                            // page. It is opened here synchronously, before any queued page runs,
                            // and the callback for the last page closes it.
                            if (invList.Count > PageLimit)
                            {
                                LoadingText = Resources.loading_data_;
                                MainViewModel.DialogView = new LoadingDialogView
                                {
                                    DataContext = this
                                };
                                MainViewModel.IsDialogCloseOnClickAway = false;
                                MainViewModel.IsDialogOpen = true;
                            }
                            pagingInventories(invList, page + 1);
                        }
                    }

                    // Only a full batch of 100 enables loading more. If the store has exactly 100
                    // more rows, the next load returns none and switches it off.
                    if (invList.Count == SqlLimit)
                    {
                        canLoadMore = true;
                    }
                }

                CanLoadMore = canLoadMore;
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// Page is 1-based. A page whose first index lies past the end of the list queues nothing.
        /// </summary>
        private void pagingInventories(List<InventoryDTO> inventories, int page)
        {
            if (inventories.Count <= ((page - 1) * PageLimit))
            {
                return;
            }
            // Background priority runs each page after higher-priority UI work, so a large batch
            // fills in gradually instead of blocking the window.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                for (int i = ((page - 1) * PageLimit); i < (page * PageLimit); i++)
                {
                    if (inventories.Count <= i) break;
                    InventoryDTO product = inventories[i];
                    // Turns stock tracking off on the fetched row itself when the store hides
                    // stock.
                    if (Store.HideStock)
                    {
                        product.TrackInventory = false;
                    }
                    Inventories.Add(product);
                }
                // Only the page that reaches the end of the list closes the dialog: for 23 rows,
                // page 3 ends at index 30, which is at least 23.
                if (inventories.Count <= (page * PageLimit))
                {
                    MainViewModel.IsDialogOpen = false;
                }
            }));
        }

        public void SearchInventory(object parameter)
        {
            // The current status is kept; because SearchText is now non-null, the load uses the
            // general search query.
            SearchText = (string)parameter;
            LoadInventories(true);
        }

        public void SelectInventoryStatus(object parameter)
        {
            SelInventoryStatus = (string)parameter;
            // A specific status discards the search text so its own query is used; choosing all
            // products keeps the search.
            if (!SelInventoryStatus.Equals(Resources.all_products))
            {
                SearchText = null;
            }
            LoadInventories(true);
        }

        private void ShowProductGroupDialog(object parameter)
        {
            // The dialog binds to this view model, so it can list ProductGroupDTOs and invoke
            // SelectProductGroupCommand; clicking away closes it.
            MainViewModel.DialogView = new ProductGroupDialogView
            {
                DataContext = this
            };
            MainViewModel.IsDialogOpen = true;
            MainViewModel.IsDialogCloseOnClickAway = true;
        }

        private void SelectProductGroup(object parameter)
        {
            // A null parameter reloads the previously selected group.
            if (parameter != null)
            {
                SelProductGroupDTO = (ProductGroupDTO)parameter;
            }
            // Storing the group's label as the status sends LoadInventories into the group branch,
            // where the label is matched back to the group's Id.
            SelInventoryStatus = SelProductGroupDTO.FParentAndName;
            SearchText = null;
            MainViewModel.IsDialogOpen = false;
            LoadInventories(true);
        }

    }
}
