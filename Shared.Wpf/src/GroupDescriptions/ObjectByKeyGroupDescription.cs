using System.ComponentModel;
using System.Globalization;

namespace Shared.Wpf.GroupDescriptions;

/// <summary>
/// Groups by the object the first selector returns; two group names match when the key selector
/// gives equal keys, so equal objects loaded as different instances share one group heading.
/// </summary>
public sealed class ObjectByKeyGroupDescription<TItem, TObject, TKey>(Func<TItem, TObject?> objectSelector, Func<TObject, TKey> keySelector) : GroupDescription
{
	public override object GroupNameFromItem(object? item, int level, CultureInfo culture) => objectSelector((TItem)item!)!;

	public override bool NamesMatch(object groupName, object itemName) =>
		groupName is TObject g && itemName is TObject i ? EqualityComparer<TKey>.Default.Equals(keySelector(g), keySelector(i)) : Equals(groupName, itemName);
}
