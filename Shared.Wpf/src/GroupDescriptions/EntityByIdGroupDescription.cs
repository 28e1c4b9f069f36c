using Shared.Data.Entities;
using System.ComponentModel;
using System.Globalization;

namespace Shared.Wpf.GroupDescriptions;

/// <summary>
/// Groups by the entity the selector returns, so rows mapping to equal entities share one group
/// heading.
/// </summary>
public sealed class EntityByIdGroupDescription<TItem, TEntity>(Func<TItem, TEntity?> entitySelector) : GroupDescription
	where TEntity : BaseDbEntity
{
	private readonly Func<TItem, TEntity?> _entitySelector = entitySelector;

	public override object GroupNameFromItem(object? item, int level, CultureInfo culture)
	{
		// The cast throws InvalidCastException when an item in the view is not a TItem.
		return _entitySelector.Invoke((TItem)item!)!;
	}
}
