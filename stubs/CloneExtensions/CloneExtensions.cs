// Stand-in for the NuGet package CloneExtensions (not served here): GetClone only.
// Deep copy of an object graph: public settable properties and public fields, collections item by item; shared and circular references stay shared.
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace CloneExtensions;

public static class CloneFactory
{
    public static T GetClone<T>(this T source) =>
        (T)Clone(source, new Dictionary<object, object>(ReferenceEqualityComparer.Instance))!;

    private static object? Clone(object? source, Dictionary<object, object> clones)
    {
        if (source == null || source is string || source is Delegate || source is Type || source.GetType().IsValueType)
            return source;
        if (clones.TryGetValue(source, out var done))
            return done;

        var type = source.GetType();
        if (source is Array array)
        {
            var arrayCopy = (Array)array.Clone();
            clones[source] = arrayCopy;
            for (var i = 0; i < array.Length; i++)
                arrayCopy.SetValue(Clone(array.GetValue(i), clones), i);
            return arrayCopy;
        }

        var copy = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, Type.EmptyTypes) != null
            ? Activator.CreateInstance(type, true)!
            : RuntimeHelpers.GetUninitializedObject(type);
        clones[source] = copy;

        if (source is IEnumerable items && type.GetMethods().FirstOrDefault(m => m.Name == "Add" && m.GetParameters().Length == 1) is { } add)
        {
            foreach (var item in items)
                add.Invoke(copy, [Clone(item, clones)]);
            return copy;
        }

        foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            if (property.CanRead && property.SetMethod != null && property.GetIndexParameters().Length == 0)
                property.SetValue(copy, Clone(property.GetValue(source), clones));
        foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            if (!field.IsInitOnly)
                field.SetValue(copy, Clone(field.GetValue(source), clones));
        return copy;
    }
}
