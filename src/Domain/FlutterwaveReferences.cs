using System;
using System.Globalization;
using System.Linq;

namespace Renrelia.Hostpanel.Plugins.Flutterwave.Domain;

internal static class FlutterwaveReferences
{
    public const string Prefix = "hp-";

    /// <summary>The longest order number a reference carries.</summary>
    public const int MaxOrderNumberLength = 60;

    public const string StampFormat = "yyyyMMddHHmmss";

    private const char StampSeparator = '-';

    /// <summary>
    /// Bundles the order's number with the session's stamp into the reference Flutterwave is given for the payment.
    /// </summary>
    /// <param name="orderNumber">The order's number.</param>
    /// <param name="startedAt">When the session started paying, with its offset.</param>
    /// <returns>The reference Flutterwave is given.</returns>
    public static string ForPayment(string orderNumber, DateTimeOffset startedAt)
    {
        // Null or empty throws here, before the length and character rules below.
        ArgumentException.ThrowIfNullOrEmpty(orderNumber);

        if (orderNumber.Length > MaxOrderNumberLength || !orderNumber.All(IsAllowed))
            throw new ArgumentException("The order number must hold only letters, digits, hyphens and underscores, "
                + $"at most {MaxOrderNumberLength} characters.", nameof(orderNumber));

        // The stamp is written in UTC, to the second, so reading it back does not depend on the
        // offset given; fractions of a second are dropped.
        var stamp = startedAt.UtcDateTime.ToString(StampFormat, CultureInfo.InvariantCulture);

        // Order number "INV-7" gives "hp-INV-7-" followed by the fourteen-digit UTC stamp.
        return Prefix + orderNumber + StampSeparator + stamp;
    }

    /// <summary>
    /// Reads the moment the session started paying back out of the reference;
    /// absent when the reference does not carry a readable stamp.
    /// </summary>
    /// <param name="reference">The reference to read.</param>
    /// <returns>The moment the session started paying, in UTC, or <see langword="null" />.</returns>
    public static DateTimeOffset? StartedAt(string reference)
    {
        // The last hyphen is taken because the order number may hold hyphens of its own, while the
        // stamp never does.
        var separator = reference.LastIndexOf(StampSeparator);

        // At index 2 the hyphen is the prefix's own, and at 3 the order number is empty; both are
        // refused.
        if (!reference.StartsWith(Prefix, StringComparison.Ordinal)
            || separator <= Prefix.Length)
            return null;

        var stamp = reference[(separator + 1)..];

        // The exact length check refuses a stamp with extra characters; AssumeUniversal reads the
        // digits as UTC.
        if (stamp.Length != StampFormat.Length || !DateTimeOffset.TryParseExact(stamp, StampFormat,
                CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var startedAt))
            return null;

        return startedAt;
    }

    /// <summary>Whether it is a reference the plugin would have handed Flutterwave.</summary>
    /// <param name="reference">The reference to check.</param>
    public static bool IsIssued(string reference)
    {
        if (StartedAt(reference) is null)
            return false;

        // The slice cannot fail: StartedAt has already found the last hyphen beyond the prefix.
        var orderNumber = reference[Prefix.Length..reference.LastIndexOf(StampSeparator)];

        // These are the rules ForPayment enforces, so only the shape ForPayment produces passes.
        return orderNumber.Length is > 0 and <= MaxOrderNumberLength && orderNumber.All(IsAllowed);
    }

    private static bool IsAllowed(char character) =>
        char.IsAsciiLetterOrDigit(character) || character == StampSeparator || character == '_';
}
