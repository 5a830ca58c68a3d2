/*
 * Returns the Inspector-assigned primary or secondary font for a FontType; an unknown value logs
 * an error and yields null, which callers must handle.
 */
using UnityEngine;

using Font = UnityEngine.Font;

public class FMFontScheme : AppFontScheme<FMFontScheme.FontType>
{
    public Font primary;
    public Font secondary;

    public enum FontType
    {
        Primary,
        Secondary
    }

    protected override Font GetFontInternal(FontType font)
    {
        switch (font)
        {
        case FontType.Primary:
            return primary;
        case FontType.Secondary:
            return secondary;
        default:
            Debug.LogError("Unknown FontType: " + font, this);
            return null;
        }
    }
}
