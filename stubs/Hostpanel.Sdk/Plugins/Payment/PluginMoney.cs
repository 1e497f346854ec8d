// Stand-in for the host panel's plug-in SDK: only the members the plug-in calls.
using System.Globalization;

namespace Hostpanel.Sdk.Plugins.Payment;

/// <summary>
/// Minor units to decimal text and back, by the ISO 4217 minor digits of the currency's numeric
/// code. The text is always invariant: digits and at most one decimal point.
/// </summary>
public static class PluginMoney
{
    // UGX, RWF, XAF and XOF have no minor unit; the stand-in knows only the currencies plug-ins sell.
    private static readonly string[] NoMinorDigits = ["800", "646", "950", "952"];
    private static readonly string[] TwoMinorDigits =
        ["818", "978", "826", "936", "404", "454", "566", "834", "840", "710", "967"];

    /// <summary>150000 in "566" gives "1500.00"; 5000 in "800" gives "5000".</summary>
    public static string ToDecimalText(long amountMinor, string currencyNumeric)
    {
        var digits = MinorDigits(currencyNumeric);
        return (amountMinor / Scale(digits)).ToString("F" + digits, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// FormatException for text that is no plain decimal or has more significant decimals than the
    /// currency has minor digits; OverflowException past a long.
    /// </summary>
    public static long ToMinorUnits(string text, string currencyNumeric)
    {
        var scaled = decimal.Parse(text, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture)
            * Scale(MinorDigits(currencyNumeric));
        if (scaled != decimal.Truncate(scaled))
        {
            throw new FormatException("The amount has more decimals than the currency has minor digits.");
        }

        return decimal.ToInt64(scaled);
    }

    private static decimal Scale(int digits) => digits == 0 ? 1M : 100M;

    private static int MinorDigits(string currencyNumeric) =>
        NoMinorDigits.Contains(currencyNumeric) ? 0
        : TwoMinorDigits.Contains(currencyNumeric) ? 2
        : throw new ArgumentOutOfRangeException(nameof(currencyNumeric), currencyNumeric, "The currency is not known.");
}
