using System;
using System.Linq;

namespace Renrelia.Hostpanel.Plugins.Flutterwave.Domain;

internal static class FlutterwavePaymentOptions
{
    public const int MaxOptions = 20;

    public const int MaxNameLength = 32;

    public const char Separator = ',';

    /// <summary>
    /// Accepts one option or several, separated by commas, each a short lower-case
    /// name with no gap in it and none repeated.
    /// </summary>
    /// <param name="raw">The text the operator typed.</param>
    /// <param name="normalized">The options in their canonical form, order kept, or <see langword="null" />.</param>
    /// <returns><see langword="true" /> when it reads as nothing or as options.</returns>
    public static bool TryNormalize(string? raw, out string? normalized)
    {
        normalized = null;

        // Whitespace-only text counts as no options and leaves normalized null.
        if (string.IsNullOrWhiteSpace(raw))
            return true;

        // Empty entries are not removed, so "card,,ussd" or a trailing comma yields an empty name
        // that IsName refuses.
        var options = raw.Split(Separator, StringSplitOptions.TrimEntries);

        // Names are lower-case only by now, so an ordinal comparison finds every repeat.
        if (options.Length > MaxOptions || !options.All(IsName)
            || options.Distinct(StringComparer.Ordinal).Count() != options.Length)
            return false;

        // " card , ussd " saves as "card,ussd".
        normalized = string.Join(Separator, options);

        return true;
    }

    /// <summary>
    /// A name is one to <see cref="MaxNameLength"/> lower-case ASCII letters.
    /// </summary>
    private static bool IsName(string name)
    {
        var length = name.Length;

        return length > 0 && length <= MaxNameLength && name.All(char.IsAsciiLetterLower);
    }
}
