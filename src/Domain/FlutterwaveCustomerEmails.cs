using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Mail;

namespace Renrelia.Hostpanel.Plugins.Flutterwave.Domain;

/// <summary>
/// Comparing the parsed address with the input rejects a display name, angle brackets or padding
/// that MailAddress would still accept.
/// </summary>
internal static class FlutterwaveCustomerEmails
{
    /// <summary>The value is a plain address with no display name to it.</summary>
    /// <param name="value">The address to check.</param>
    /// <returns><see langword="true" /> when the address is a plain mail address.</returns>
    public static bool IsValid([NotNullWhen(true)] string? value) => !string.IsNullOrEmpty(value)
        && MailAddress.TryCreate(value, out var address)
        && string.Equals(address.Address, value, StringComparison.Ordinal);
}
