/*
 * Backs a dialog for picking several units of measure: it loads UOMs through the service, keeps
 * those whose name contains SearchQuery, and wraps each in a selectable item. Selection changes on
 * items are announced as HasAnySelectedItems, which in turn makes ConfirmCommand re-check whether
 * it can run. Reloads run on the UI thread and carry over ticks by Id. Cancel or Confirm releases
 * the change subscription and raises RequestClose with the outcome.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Shared.Common;
using Shared.Data.Entities;
using Shared.Data.Filters;
using Shared.DI.Infrastructure;
using Shared.Events;
using Shared.Events.Interfaces;
using Shared.Interfaces;
using Shared.Ui.Interfaces;

namespace Backoffice.UI.ViewModels;


    public partial class ProductUomMultiselectVM : ObservableObject
    {
        private readonly IUOMService _uomService;
        private readonly IEntityEventStore _entityEventStore;
        private readonly IUIThreadHelper _uiThreadHelper;

        private readonly UomFilter? _filter;
        private readonly string[]? _includes;
        private readonly IDisposable _uomChangedHandler;
    
        /// <summary>
        /// The flag is true only from Confirm, which also passes the non-empty selection; Cancel
        /// sends false and null.
        /// </summary>
        public event Action<bool, List<UOM>?>? RequestClose;

        public bool HasAnySelectedItems => Items.Any(i => i.IsSelected);

        public ObservableCollection<SelectableItem<UOM>> Items { get; } = new();

        /// <summary>
        /// Changing the generated SearchQuery property does not reload by itself; the list is
        /// refiltered only when Search or Refresh runs.
        /// </summary>
        [ObservableProperty]
        private string searchQuery = string.Empty;

    public ProductUomMultiselectVM(
            UomFilter? filter = null,
            string[]? includes = null)
        {
            _uomService = ServiceLocator.GetRequiredService<IUOMService>();
            _entityEventStore = ServiceLocator.GetRequiredService<IEntityEventStore>();
            _uiThreadHelper = ServiceLocator.GetRequiredService<IUIThreadHelper>();
            _filter = filter;
            _includes = includes;

            Items.CollectionChanged += Items_CollectionChanged;
            PropertyChanged += ProductUomMultiselectVM_PropertyChanged;

            // Any change to a UOM reloads the list; earlier ticks are kept by Id.
            // The handler is released when the dialog closes.
            _uomChangedHandler = _entityEventStore.RegisterHandler<EntityChangedEvent<UOM>>(evt =>
            {
                LoadDataAsync();
            });

            LoadDataAsync();
        }

        /// <summary>
        /// Links selection state to the command, so ConfirmCommand re-queries CanConfirm whenever
        /// HasAnySelectedItems is announced.
        /// </summary>
        private void ProductUomMultiselectVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(HasAnySelectedItems))
            {
                ConfirmCommand.NotifyCanExecuteChanged();
            }
        }

        /// <summary>
        /// Hooks each added item so its IsSelected changes are heard, and announces
        /// HasAnySelectedItems after every collection change, since adding or clearing items can
        /// change the answer.
        /// </summary>
        private void Items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (SelectableItem<UOM> item in e.OldItems)
                {
                    item.PropertyChanged -= OnSelectableItemPropertyChanged;
                }
            }

            if (e.NewItems != null)
            {
                foreach (SelectableItem<UOM> item in e.NewItems)
                {
                    item.PropertyChanged += OnSelectableItemPropertyChanged;
                }
            }

            OnPropertyChanged(nameof(HasAnySelectedItems));
        }

        private void OnSelectableItemPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (sender is null)
            {
                return;
            }

            if (e.PropertyName == nameof(SelectableItem<UOM>.IsSelected))
            {
                OnPropertyChanged(nameof(HasAnySelectedItems));
            }
        }

        private List<UOM> GetSelectedItems()
        {
            return Items
                .Where(i => i.IsSelected)
                .Select(i => i.Item)
                .ToList();
        }

        private async Task LoadDataAsync()
        {
            await _uiThreadHelper.RunOnUIThreadAsync(async () =>
            {
                // Only ticks on items currently listed are kept: if a search hides a ticked UOM,
                // the next reload no longer knows its Id and it comes back unticked.
                List<Guid?> selectedIds = GetSelectedItems()
                    .Select(i => i.Id)
                    .ToList();

                var uoms = await _uomService.GetAllAsync(_filter, _includes, false);

                Items.Clear();
                // Name matching ignores case under the current culture, so a query of "kg" keeps a
                // UOM named "KG".
                foreach (var uom in uoms.Where(u => u.Name.Contains(SearchQuery, StringComparison.CurrentCultureIgnoreCase)))
                {
                    var selectableItem = new SelectableItem<UOM>(uom,
                        selectedIds.Contains(uom.Id));

                    Items.Add(selectableItem);
                }
            });
        }

        [RelayCommand]
        public void Cancel()
        {
            _uomChangedHandler.Dispose();
            RequestClose?.Invoke(false, null);
        }

        [RelayCommand(CanExecute = nameof(CanConfirm))]
        public void Confirm()
        {
            List<UOM> selectedUoms = GetSelectedItems();
            // Returns without closing when nothing is ticked, even though CanConfirm normally
            // keeps the command disabled then.
            if (selectedUoms.Count == 0)
            {
                return;
            }

            // Disposing before closing stops later UOM changes from reloading a dialog that is no
            // longer shown.
            _uomChangedHandler.Dispose();
            RequestClose?.Invoke(true, selectedUoms);
        }

        public bool CanConfirm()
        {
            return HasAnySelectedItems;
        }

        [RelayCommand]
        public async Task Refresh()
        {
            await LoadDataAsync();
        }

        [RelayCommand]
        public async Task Search()
        {
            await LoadDataAsync();
        }
}
