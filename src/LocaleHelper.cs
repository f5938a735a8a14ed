using System.Globalization;

/// <summary>
/// Formats coin amounts for display in one fixed culture: grouped digits ("10,000") or a short
/// form with a suffix ("1.5K").
/// </summary>
public static class LocaleHelper
{
    private static readonly CultureInfo Culture = CultureInfo.InvariantCulture;

    public static string ToCoins(float value)
    {
        return value.ToString("#,0.##", Culture);
    }

    /// <summary>
    /// Thousands, millions and billions get K, M and B with at most one decimal; smaller amounts
    /// are shown whole.
    /// </summary>
    public static string ToCoinsShort(float value)
    {
        if (value >= 1000000000f)
            return (value / 1000000000f).ToString("0.#", Culture) + "B";
        if (value >= 1000000f)
            return (value / 1000000f).ToString("0.#", Culture) + "M";
        if (value >= 1000f)
            return (value / 1000f).ToString("0.#", Culture) + "K";
        return value.ToString("0.##", Culture);
    }
}
