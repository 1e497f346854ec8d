namespace Renrelia.Hostpanel.Plugins.Flutterwave.Infrastructure.Configuration;

// What the API client needs. Deliberately nothing about mode or currencies: the secret key alone
// determines whom we talk to, and what is saleable is the domain's business, not the client's.
internal sealed class FlutterwaveClientOptions
{
    public FlutterwaveClientOptions(string secretKey)
    {
        // Checked at construction and read-only afterwards, so no instance ever holds a null,
        // empty or whitespace key.
        ArgumentException.ThrowIfNullOrWhiteSpace(secretKey);

        SecretKey = secretKey;
    }

    public string SecretKey { get; }

    // A secret on a log line is worse than no diagnostics at all.
    public override string ToString() => "FlutterwaveClientOptions { SecretKey = *** }";
}
