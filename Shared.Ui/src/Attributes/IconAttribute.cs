/*
 * Attaches a glyph string to enum fields and reads it back. GetIconUnicode finds the
 * FontAwesomeIcon field named by icon.ToString() and returns that field's Unicode, or an empty
 * string when the field has no IconAttribute.
 */
using Shared.Ui.Enums;

namespace Shared.Ui.Attributes;

[AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
public sealed class IconAttribute : Attribute
{
    #region Properties

    public string Unicode { get; }

    #endregion Properties

    #region Methods

    public static string GetIconUnicode(FontAwesomeIcon icon)
    {
        // A value outside the enum formats as digits, such as "123", which names no member, so it
        // falls through to the empty result.
        var members = typeof(FontAwesomeIcon).GetMember(icon.ToString());

        if (members.Length > 0)
        {
            var attributes = members[0].GetCustomAttributes(typeof(IconAttribute), false);

            if (attributes.Length > 0)
            {
                return ((IconAttribute)attributes[0]).Unicode;
            }
        }

        return string.Empty;
    }

    #endregion Methods

    public IconAttribute(string unicode)
    {
        Unicode = unicode;
    }
}
