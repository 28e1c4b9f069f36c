/*
 * Checks that GetIconUnicode returns a member's glyph string, and an empty string for a value
 * outside the enum.
 */
using Shared.Ui.Attributes;
using Shared.Ui.Enums;

namespace Shared.Ui.Tests;

public class IconAttributeTests
{
    [Fact]
    public void GetIconUnicode_ReturnsGlyphOfMember_AndEmptyForUndefinedValue()
    {
        Assert.Equal("\uF00C", IconAttribute.GetIconUnicode(FontAwesomeIcon.Check));
        Assert.Equal(string.Empty, IconAttribute.GetIconUnicode((FontAwesomeIcon)9999));
    }
}
