/*
 * Converts between positive decimal amounts and integer minor units for a currency, handing
 * invariant-culture text to PluginMoney along with the currency's numeric code.
 */
using System.Globalization;
using Hostpanel.Sdk.Plugins.Payment;

namespace Renrelia.Hostpanel.Plugins.Flutterwave.Domain;

// Conversions between decimal amounts and minor units, by the currency's ISO numeric code.
internal static class FlutterwaveAmounts
{
    public static decimal ToDecimal(long amountMinor, FlutterwaveCurrency currency)
    {
        if (amountMinor <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(amountMinor), amountMinor, "An amount must be positive.");
        }

        return decimal.Parse(
            PluginMoney.ToDecimalText(amountMinor, currency.Numeric),
            NumberStyles.AllowDecimalPoint,
            CultureInfo.InvariantCulture);
    }

    public static long? ToMinor(decimal? amount, FlutterwaveCurrency currency)
    {
        // Null, zero and negative amounts all match this pattern and give null, unlike ToDecimal,
        // which throws for them.
        if (amount is not > 0M)
        {
            return null;
        }

        // Only format and overflow failures from the conversion become null; any other exception
        // propagates.
        try
        {
            return PluginMoney.ToMinorUnits(amount.Value.ToString(CultureInfo.InvariantCulture), currency.Numeric);
        }
        catch (Exception error) when (error is FormatException or OverflowException)
        {
            return null;
        }
    }
}
