using System.ComponentModel;
using Shared.Data.Entities;

namespace Shared.Common.Models;

/// <summary>
/// IsChanged turns true on any other property change; it stays settable so that a screen can
/// restore it after reassigning a value.
/// </summary>
public class ProductUomModel : EntityModel<ProductUom>, IFactory<ProductUom, ProductUomModel>, IDisposable
{
    public ProductUomModel() : this(new ProductUom()) { }

    private ProductUomModel(ProductUom entity) : base(entity) => PropertyChanged += MarkChanged;

    public static ProductUomModel New(ProductUom entity) => new(entity);

    public UOM? UOM
    {
        get => Entity.UOM;
        set => SetProperty(Entity.UOM, value, Entity, (e, v) => e.UOM = v);
    }

    public bool IsChanged
    {
        get;
        set => SetProperty(ref field, value);
    }

    private void MarkChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(IsChanged)) IsChanged = true;
    }

    public void Dispose() => PropertyChanged -= MarkChanged;
}
