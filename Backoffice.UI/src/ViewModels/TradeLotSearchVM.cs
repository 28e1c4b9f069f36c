/*
 * Backs a paged search dialog for trade lots. LoadDataAsync asks ITradeLotService for the page
 * given by CurrentPage, PageSize and SearchQuery, then on the UI thread replaces Items and takes
 * CurrentPage and TotalPages from the result. Paging and search commands first change those
 * properties and then reload. Confirm and Cancel end the dialog by raising RequestClose. Services
 * come from ServiceLocator, and the instance must be disposed to stop reloading when a TradeLot
 * change event arrives.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Shared.Common;
using Shared.Data.Entities;
using Shared.DI.Infrastructure;
using Shared.Events;
using Shared.Events.Interfaces;
using Shared.Interfaces;
using Shared.Ui.Interfaces;

namespace Backoffice.UI.ViewModels {
    public partial class TradeLotSearchVM : ObservableObject, IDisposable {
        private readonly ITradeLotService _tradeLotService;
        private readonly IEntityEventStore _entityEventStore;
        private readonly IUIThreadHelper _uiThreadHelper;
        private readonly IDisposable _tradeLotChangedHandler;
        /// <summary>
        /// Listeners receive true with the selected lot from Confirm, or false with null from
        /// Cancel.
        /// </summary>
        public event Action<bool, TradeLot?>? RequestClose;
        public ObservableCollection<TradeLot> Items { get; } = [];
        [ObservableProperty]
        private TradeLot? selectedItem;

        #region Pagination

        [ObservableProperty]
        private int currentPage = 1;

        [ObservableProperty]
        private int totalPages = 1;

        [ObservableProperty]
        private int pageSize = 1000;

        [ObservableProperty]
        private string searchQuery = string.Empty;

        #endregion

        #region Constructor

        public TradeLotSearchVM() {
            _tradeLotService = ServiceLocator.GetRequiredService<ITradeLotService>();
            _entityEventStore = ServiceLocator.GetRequiredService<IEntityEventStore>();
            _uiThreadHelper = ServiceLocator.GetRequiredService<IUIThreadHelper>();

            // Any TradeLot change reloads the current page with the current query. The load is not
            // awaited, so overlapping loads can each clear and refill Items. Dispose releases the handler.
            _tradeLotChangedHandler = _entityEventStore.RegisterHandler<EntityChangedEvent<TradeLot>>(evt => {
                _ = LoadDataAsync();
            });
            _ = LoadDataAsync();
        }

        /// <summary>
        /// Unregisters the change handler; until this runs, each TradeLot change event keeps
        /// triggering a reload on this instance.
        /// </summary>
        public void Dispose() => _tradeLotChangedHandler.Dispose();

        #endregion

        #region Data Operations

        /// <summary>
        /// When a load fails, an error dialog is shown and Items, CurrentPage and TotalPages keep
        /// their previous values.
        /// </summary>
        private async Task LoadDataAsync() {
            // Carregar dados em background; uma falha é mostrada, não descartada
            PaginatedResult<TradeLot> paginatedResults;
            try {
                paginatedResults = await _tradeLotService.GetPaginatedAsync(CurrentPage, PageSize, SearchQuery);
            } catch (Exception ex) {
                ServiceLocator.GetRequiredService<IMessageDialogService>().ShowError(ex.Message, "Erro ao carregar");
                return;
            }

            // Atualizar UI na thread principal
            await _uiThreadHelper.RunOnUIThreadAsync(async () => {
                Items.Clear();
                // CurrentPage is replaced by the page the service reports, so a requested value
                // such as -1 from GoLast ends up as whatever page number the result carries.
                CurrentPage = paginatedResults.CurrentPage;
                TotalPages = paginatedResults.TotalPages;

                foreach (var item in paginatedResults.Items) {
                    Items.Add(item);
                }
            });
        }

        #endregion

        #region Commands


        [RelayCommand]
        public async Task Cancel() {
            RequestClose?.Invoke(false, null);
            await Task.CompletedTask;
        }

        [RelayCommand]
        public async Task Confirm() {
            // With no selection the command returns without raising RequestClose, so the dialog
            // stays open.
            if (SelectedItem == null) {
                return;
            }
            RequestClose?.Invoke(true, SelectedItem);
            await Task.CompletedTask;
        }


        #region Pagination

        [RelayCommand]
        public async Task GoFirst() {
            CurrentPage = 1;
            await LoadDataAsync();
        }

        [RelayCommand]
        public async Task GoLast() {
            // The value -1 is passed to the service as the page request, and LoadDataAsync then
            // stores the page number the result reports.
            CurrentPage = -1;
            await LoadDataAsync();
        }

        [RelayCommand]
        public async Task GoPrevious() {
            CurrentPage--;
            await LoadDataAsync();
        }

        [RelayCommand]
        public async Task GoNext() {
            CurrentPage++;
            await LoadDataAsync();
        }

        [RelayCommand]
        public async Task GoPage(object page) {
            // The command parameter must be a boxed int; any other type makes this cast throw
            // before a load starts.
            CurrentPage = (int)page;
            await LoadDataAsync();
        }
        #endregion

        #region DataGrid

        [RelayCommand]
        public async Task Refresh() {
            await LoadDataAsync();
        }

        [RelayCommand]
        public async Task GridDoubleClick(TradeLot selectedItem) {
            // The row argument is not used; Confirm acts on SelectedItem.
            await Confirm();
        }

        #endregion

        #region Search

        [RelayCommand]
        public async Task Search() {
            await LoadDataAsync();
        }

        [RelayCommand]
        public async Task ClearSearch() {
            // Emptying the query before reloading requests the current page with no search filter.
            SearchQuery = string.Empty;
            await LoadDataAsync();
        }

        #endregion

        #endregion
    }
}
