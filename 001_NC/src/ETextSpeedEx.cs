/*
 * Turns a text speed setting into a multiplier. Slower settings give values above 1, faster ones
 * give values below 1, and any unlisted value gives 1.
 */
using TMPro;
using UnityEngine;

public static class ETextSpeedEx
{
    public static float GetFactor(this ETextSpeed s)
    {
        switch (s)
        {
            case ETextSpeed.VerySlow:
                return 3f;
            case ETextSpeed.Slow:
                return 1.5f;
            case ETextSpeed.Normal:
                return 1f;
            case ETextSpeed.Fast:
                return 0.8f;
            case ETextSpeed.VeryFast:
                return 0.6f;
            default:
                return 1f;
        }
    }
}
