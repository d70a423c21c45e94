/*
 * Rounds and formats float values for display, keeping one decimal below ten and whole numbers
 * from ten up, with an optional explicit sign.
 */
using UnityEngine;
using Assets.Scripts.UI_new.Popups.CardInfo;

public static class FloatExtensions 
{
    public static float RoundWithSpecialAccuracy(this float value)
    {
        if (value >= 10f)
        {
            // From ten up, adding 0.5 then truncating rounds to a whole number, e.g. 12.6 gives
            // (int)13.1 = 13.
            return (int) (value + 0.5f);
        }

        // Below ten, one decimal is kept: 3.14 gives (int)31.9 = 31, then 31 / 10 = 3.1.
        return ((int) (value*10 + 0.5f))/10f;
    }

    public static string ToStringWithSpecialAccuracy(this float value, CardInfoDataStorage.ParameterIDs id, bool leadingPlus = false)
    {
        string afterDotFormat;

        if (leadingPlus)
        {
            // The semicolon splits positive and negative sections, so 1.26 shows as +1.3 and -1.26
            // as -1.3; zero uses the first section and shows as +0.
            afterDotFormat = "+0.#;-0.#";
        }
        else
        {
            afterDotFormat = "0.#";
        }

        return value.ToString(afterDotFormat);
    }

    /// <summary>
    /// A color channel from 0..255 to 0..1, as Helper.Color255ToColor1 computes it.
    /// </summary>
    public static float Color255ToColor1(this float color255)
    {
        return Assets.Scripts.Shared.Helper.Color255ToColor1(color255);
    }
} 
