/*
 * Checks a webhook's verif-hash header against the configured hash by comparing their UTF-8 bytes
 * in constant time.
 */
using System.Security.Cryptography;
using System.Text;

namespace Renrelia.Hostpanel.Plugins.Flutterwave.Domain;

/// <summary>Constant-time verification of Flutterwave webhook hashes.</summary>
internal static class FlutterwaveWebhookSignatures
{
    public const string HeaderName = "verif-hash";

    public static bool Matches(string? configuredHash, string? headerValue)
    {
        // A missing or empty value on either side fails the check, so an unset configured hash
        // never matches any header.
        if (string.IsNullOrEmpty(configuredHash) || string.IsNullOrEmpty(headerValue))
        {
            return false;
        }

        return CryptographicOperations.FixedTimeEquals(
            Encoding.UTF8.GetBytes(configuredHash),
            Encoding.UTF8.GetBytes(headerValue));
    }
}
