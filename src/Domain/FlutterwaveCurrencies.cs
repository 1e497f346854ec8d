namespace Renrelia.Hostpanel.Plugins.Flutterwave.Domain;

// The saleable currencies. Flutterwave names a currency by its ISO 4217 alpha code in the
// transactions it reports, so the alpha code is also how foreign data finds us. The table is tiny
// and never varies at runtime, so it stays static rather than behind an interface it would only
// ever have one implementation of.
internal static class FlutterwaveCurrencies
{
    // Alphabetical, since the merchant's checkout list follows.
    internal static readonly IReadOnlyList<FlutterwaveCurrency> All =
    [
        new FlutterwaveCurrency("EGP", "818"),
        new FlutterwaveCurrency("EUR", "978"),
        new FlutterwaveCurrency("GBP", "826"),
        new FlutterwaveCurrency("GHS", "936"),
        new FlutterwaveCurrency("KES", "404"),
        new FlutterwaveCurrency("MWK", "454"),
        new FlutterwaveCurrency("NGN", "566"),
        new FlutterwaveCurrency("RWF", "646"),
        new FlutterwaveCurrency("TZS", "834"),
        new FlutterwaveCurrency("UGX", "800"),
        new FlutterwaveCurrency("USD", "840"),
        new FlutterwaveCurrency("XAF", "950"),
        new FlutterwaveCurrency("XOF", "952"),
        new FlutterwaveCurrency("ZAR", "710"),
        new FlutterwaveCurrency("ZMW", "967"),
    ];

    /// <summary>
    /// Case-sensitive: "eur" finds nothing. TryParseList trims tokens but never folds case.
    /// </summary>
    public static FlutterwaveCurrency? FromAlpha(string alpha) =>
        All.FirstOrDefault(c => string.Equals(c.Alpha, alpha, StringComparison.Ordinal));

    public static FlutterwaveCurrency? FromNumeric(string numeric) =>
        All.FirstOrDefault(c => string.Equals(c.Numeric, numeric, StringComparison.Ordinal));

    // Unparseable, unknown and duplicated alike: a currency the panel cannot identify is not one it
    // may sell. An empty list is "not configured", which is the safe way round.
    public static bool TryParseList(string? raw, out IReadOnlyList<FlutterwaveCurrency> currencies)
    {
        List<FlutterwaveCurrency> parsed = [];
        // Assigned before any return, so on failure the out list holds whatever was parsed so far,
        // not an empty list.
        currencies = parsed;

        if (string.IsNullOrWhiteSpace(raw))
        {
            return true;
        }

        // An empty token, as in "EUR,,USD" or a trailing comma, trims to "" and fails the whole
        // list.
        foreach (string token in raw.Split(','))
        {
            FlutterwaveCurrency? currency = FromAlpha(token.Trim());
            // A duplicate such as "EUR, EUR" fails the whole list rather than being dropped.
            if (currency is null || parsed.Contains(currency))
            {
                return false;
            }

            parsed.Add(currency);
        }

        return true;
    }
}
