/*
 * Drives a dialog for creating or editing one production-run product on an egg grader.
 * Initialization builds one selectable lane per grader lane, loads product types and production
 * states, then either seeds a new draft model or builds one from the given entity. Products are
 * chosen through a search dialog limited to packaged-egg products of the given production system,
 * and choosing one copies its first BOM and first packaging onto the model. Save and
 * save-and-start copy the selected lanes into the model, validate, and pass the entity to the host
 * through RequestClose.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Shared.Client.Wpf.TerminalDialogs;
using Shared.Common.Models;
using Shared.Data.Entities;
using Shared.Data.Filters;
using Shared.DI.Infrastructure;
using Shared.Interfaces;
using Shared.Ui.Enums;
using Shared.Ui.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;


namespace Shared.Client.ViewModels;

public partial class ProductionProductDetailViewModel : ObservableObject
{
	private readonly IMessageDialogService _messageDialogManager;
	private readonly IProductTypeService _productTypeService;
	private readonly IProductionStateService _productionStateService;
	private List<ProductionState> _productionStates;
	private readonly EggGraderModel _eggGrader;
	private readonly EggProductionSystem _eggProductionSystem;
	/// <summary>
	/// Lane numbers listed here only mark lanes as active; they do not limit which lanes can be
	/// selected.
	/// </summary>
	private readonly List<int> _activeLanes;
	private readonly List<Guid> _excludedProductIds;
	/// <summary>
	/// Set by LoadDataAsync; ProductSearch reads its Id, so searching before loading finishes would
	/// fail.
	/// </summary>
	private ProductType _packagedEggProductType;

	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(Gtin))]
	public partial ProductionRunProductModel ProductionRunProductModel { get; set; } = new ProductionRunProductModel();

	/// <summary>
	/// True when the model's production state code is "draft". SaveAndStart is allowed only while
	/// this is true.
	/// </summary>
	[ObservableProperty]
	[NotifyCanExecuteChangedFor(nameof(SaveCommand))]
	[NotifyCanExecuteChangedFor(nameof(SaveAndStartCommand))]
	public partial bool IsNew { get; set; }

	[ObservableProperty]
	[NotifyCanExecuteChangedFor(nameof(SaveCommand))]
	[NotifyCanExecuteChangedFor(nameof(SaveAndStartCommand))]
	public partial bool IsRunning { get; set; }

	/// <summary>
	/// Arguments are (saved, entity, start). Cancel and an initialization failure pass (false,
	/// null, false); a valid save passes (true, entity, isStart).
	/// </summary>
	public event Action<bool, ProductionRunProduct, bool> RequestClose;

	/// <summary>
	/// Empty when no product or no packaging is set; otherwise the packaging's GTIN.
	/// </summary>
	public string Gtin
	{
		get
		{
			if (ProductionRunProductModel.Product == null)
				return string.Empty;
			if (ProductionRunProductModel.ProductPackaging == null)
				return string.Empty;

			return ProductionRunProductModel.ProductPackaging.GTIN;
		}
	}

	/// <summary>
	/// One row per grader lane. The view model tracks its property changes so that selecting a lane
	/// re-evaluates the save commands.
	/// </summary>
	public class SelectableLane : ObservableObject
	{
		public required int LaneNum { get; set; }

		private bool isSelected;
		public required bool IsSelected
		{
			get => isSelected;
			set => SetProperty(ref isSelected, value);
		}

		private bool isActive;
		public required bool IsActive
		{
			get => isActive;
			set => SetProperty(ref isActive, value);
		}
	}

	/// <summary>
	/// Navigation paths passed to the product search, so the returned product carries the BOMs and
	/// packagings that ProductionRunProductModel_PropertyChanged reads.
	/// </summary>
	string[] _productIncludes = new[]
	{
		"BOMs",
		"BOMs.Lines",
		"BOMs.Lines.Product",
		"BOMs.Lines.Product.ProductType",

		"EggGrade",
		"EggGrade",
		"ProductEggSizeMappings",
		"ProductEggSizeMappings.EggSize",
		
		"ProductPackagings.ProductPackagingLines",
		"ProductPackagings.ProductPackagingLines.Product",
		"ProductPackagings.ProductPackagingLines.Product.ProductType",
		
		"ProductType",
		"UOM",
	};

	[ObservableProperty]
	public partial ObservableCollection<SelectableLane> Lanes { get; set; } = new ObservableCollection<SelectableLane>();

	/// <summary>
	/// InitializeAsync is started without being awaited, so the constructor returns before any data
	/// is loaded; its errors are handled inside it.
	/// </summary>
	public ProductionProductDetailViewModel(EggGrader eggGrader, EggProductionSystem eggProductionSystem, List<int> activeLanes, List<Guid> excludedProductIds, ProductionRunProduct productionRunProduct = null, DateTime? bestBeforeDate = null)
	{
		_eggGrader = new EggGraderModel(eggGrader);
		_eggProductionSystem = eggProductionSystem;
		_activeLanes = activeLanes;
		_excludedProductIds = excludedProductIds;

		_messageDialogManager = ServiceLocator.GetRequiredService<IMessageDialogService>();
		_productTypeService = ServiceLocator.GetRequiredService<IProductTypeService>();
		_productionStateService = ServiceLocator.GetRequiredService<IProductionStateService>();

		InitializeAsync(productionRunProduct, bestBeforeDate);
	}

	private async Task InitializeAsync(ProductionRunProduct productionRunProduct,DateTime? bestBeforeDate)
	{
		try
		{
			// Yields first, so the dialog has subscribed to RequestClose before a failure closes it.
			await Task.Yield();

			// Subscribed before lanes are added, so each added lane gets its PropertyChanged
			// handler.
			Lanes.CollectionChanged += Lanes_CollectionChanged;

			// The lane count is capped by the highest mapped lane: with mappings {1,2,3} and
			// {4,5,6} and NumLanes 8, lanes 1 to 6 are created. With no mappings, Max throws and
			// the catch block closes the dialog.
			var maxLaneMapping = _eggGrader.TrackGroupLaneMappings.Values.SelectMany(v => v).Max();
			var numLanes = Math.Min(_eggGrader.NumLanes, maxLaneMapping);
			for (int i = 1; i <= numLanes; i++)
			{
				bool isActive = _activeLanes.Contains(i);
				Lanes.Add(new SelectableLane { LaneNum = i, IsSelected = false, IsActive = isActive });
			}
			

			// Must complete before the model is prepared, because a new model takes its draft
			// state from _productionStates.
			await LoadDataAsync();

			if (productionRunProduct == null)
				PrepareNewProductionRunProduct(bestBeforeDate);
			else
				LoadProductionRunProduct(productionRunProduct);

		}
		catch (Exception ex)
		{
			// Any failure, including a missing "draft" state or "packagedegg" type found through
			// First, reports the message and closes the dialog unsaved.
			_messageDialogManager.Show("Erro ao inicializar: " + ex.Message);
			RequestClose?.Invoke(false, null, false);
		}
	}

	private void Lanes_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
	{
		SaveCommand.NotifyCanExecuteChanged();
		SaveAndStartCommand.NotifyCanExecuteChanged();

		if (e.NewItems != null)
			foreach (SelectableLane item in e.NewItems)
				item.PropertyChanged += SelectableLane_PropertyChanged;
		if (e.OldItems != null)
			foreach (SelectableLane item in e.OldItems)
				item.PropertyChanged -= SelectableLane_PropertyChanged;
	}

	private void SelectableLane_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		SaveCommand.NotifyCanExecuteChanged();
		SaveAndStartCommand.NotifyCanExecuteChanged();
	}

	/// <summary>
	/// Replacing the model recomputes both flags from its state; a null state makes both false.
	/// </summary>
	partial void OnProductionRunProductModelChanged(ProductionRunProductModel oldValue, ProductionRunProductModel newValue)
	{
		IsNew = ProductionRunProductModel.ProductionState?.Code == "draft";
		IsRunning = ProductionRunProductModel.ProductionState?.Code == "inProgress";
	}

	private void PrepareNewProductionRunProduct(DateTime? bestBeforeDate)
	{
		ProductionRunProductModel = new ProductionRunProductModel
		{
			BestBeforeDate = bestBeforeDate,
			ProductionState = _productionStates.First(ps=>ps.Code == "draft"),
		};

		ProductionRunProductModel.PropertyChanged += ProductionRunProductModel_PropertyChanged;
	}

	private void LoadProductionRunProduct(ProductionRunProduct productionRunProduct)
	{
		ProductionRunProductModel = new ProductionRunProductModel(productionRunProduct);
		ProductionRunProductModel.PropertyChanged += ProductionRunProductModel_PropertyChanged;

		// Restores the lane checkboxes from the saved lanes; saved lane numbers beyond the created
		// lanes are ignored.
		foreach (var lane in Lanes)
			lane.IsSelected = ProductionRunProductModel.Lanes.Contains(lane.LaneNum);
	}

	/// <summary>
	/// Picking a product resets BOM and packaging to the product's first ones, and clearing the
	/// product sets both to null. Only IsNew follows later state changes; IsRunning is recomputed
	/// only when the whole model is replaced.
	/// </summary>
	private void ProductionRunProductModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		if (e.PropertyName == nameof(ProductionRunProductModel.Product))
		{
			ProductionRunProductModel.BOM = ProductionRunProductModel.Product?.BOMs?.FirstOrDefault();
			ProductionRunProductModel.ProductPackaging = ProductionRunProductModel.Product?.ProductPackagings?.FirstOrDefault();
			OnPropertyChanged(nameof(Gtin));
		}
		if (e.PropertyName == nameof(ProductionRunProductModel.ProductPackaging))
		{
			OnPropertyChanged(nameof(Gtin));
		}
		if (e.PropertyName == nameof(ProductionRunProductModel.ProductionState))
		{
			IsNew = ProductionRunProductModel.ProductionState?.Code == "draft";
		}
	}

	private async Task LoadDataAsync()
	{
		var productTypes = await _productTypeService.GetAllAsync();
		_packagedEggProductType = productTypes.First(pt => pt.Code == "packagedegg");

		_productionStates = await _productionStateService.GetAllAsync();
	}

	[RelayCommand]
	private void Cancel()
	{
		RequestClose?.Invoke(false, null, false);
	}

	[RelayCommand]
	protected void ProductClear()
	{
		ProductionRunProductModel.Product = null;
	}

	[RelayCommand]
	protected void ProductSearch()
	{

		// Restricts the search to packaged-egg products of this production system that have both a
		// BOM and a packaging.
		var filter = new ProductFilter
		{
			ProductTypeIds = [_packagedEggProductType.Id.Value],
			EggProductionSystemId = _eggProductionSystem.Id,
			HasBOM = true,
			HasProductPackaging = true
		};

		var dlg = new ProductSearchDialog(filter, _productIncludes);
		var dialogResult = dlg.ShowDialog();

		// A cancelled dialog or empty result leaves the current product unchanged.
		if (dialogResult == true && dlg.Result != null)
			ProductionRunProductModel.Product = dlg.Result;

	}

	/// <summary>
	/// Checks run in order and show only the first failure. A selected lane is required only when
	/// starting, not for a plain save.
	/// </summary>
	private bool Validate(bool isStart)
	{
		if (ProductionRunProductModel.Product == null)
		{
			_messageDialogManager?.Show("Produto vazio ou inválido", "Erro validação");
			return false;
		}

		if (ProductionRunProductModel.BOM == null)
		{
			_messageDialogManager?.Show("Ficha Técnica vazia ou inválida", "Erro validação");
			return false;
		}

		if (ProductionRunProductModel.ProductPackaging == null)
		{
			_messageDialogManager?.Show("Embalagem vazia ou inválida", "Erro validação");
			return false;
		}

		if(isStart)
		{
			if (!Lanes.Any(l => l.IsSelected))
			{
				_messageDialogManager?.Show("Nenhuma linha selecionada", "Erro validação");
				return false;
			}
		}

		return true;
	}

	void _Save(bool isStart = false)
	{

		// The lanes are written into the model and the entity is built before validation, so a
		// failed validation still leaves the model's lane list updated.
		var lanes = Lanes.Where(l => l.IsSelected).Select(l => l.LaneNum).ToList();

		ProductionRunProductModel.Lanes.Clear();
		foreach (var l in lanes)
			ProductionRunProductModel.Lanes.Add(l);

		var entity = ProductionRunProductModel.GetEntity();

		if (!Validate(isStart))
			return;

		RequestClose?.Invoke(true, entity, isStart);
	}


	[RelayCommand(CanExecute = nameof(CanSave))]
	private void Save()
	{
		_Save();

	}

	private bool CanSave()
	{
		return true;
	}



	[RelayCommand(CanExecute = nameof(CanSaveAndStart))]
	private void SaveAndStart()
	{
		_Save(true);
	}

	/// <summary>
	/// Requires a draft state and at least one selected lane. The lane event handlers and the IsNew
	/// notification keep this check current.
	/// </summary>
	private bool CanSaveAndStart()
	{
		if (IsNew == false)
			return false;

		if (!Lanes.Any(l => l.IsSelected))
			return false;

		return true;
	}
}
