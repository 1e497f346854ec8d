using Renrelia.Hostpanel.Plugins.Flutterwave.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Flutterwave.Domain;

// A secret key, not a password: Flutterwave tells the two apart by its prefix, and we may
// verify that prefix but never authorise anything with it.
internal static class FlutterwaveApiKeys
{
    public const string TestPrefix = "FLWSECK_TEST-";

    public const string LivePrefix = "FLWSECK-";

    /// <summary>
    /// The length must exceed the prefix, so a bare prefix fails. The prefixes differ at their
    /// eighth character ("_" against "-"), so a test key never suits Live and a live key never
    /// suits Test.
    /// </summary>
    public static bool Suits(FlutterwaveMode mode, string secretKey) => mode switch
    {
        FlutterwaveMode.Test => secretKey.Length > TestPrefix.Length
                                && secretKey.StartsWith(TestPrefix, StringComparison.Ordinal),
        FlutterwaveMode.Live => secretKey.Length > LivePrefix.Length
                                && secretKey.StartsWith(LivePrefix, StringComparison.Ordinal),
        _ => throw new ArgumentOutOfRangeException(nameof(mode), mode, "The mode is not a defined mode.")
    };
}
