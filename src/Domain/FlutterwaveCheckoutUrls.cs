namespace Renrelia.Hostpanel.Plugins.Flutterwave.Domain;

// A host to render and return to, per the plugin contract. The registrable domain is the boundary:
// pay.flutterwave.com sits under it and flutterwave.com.attacker.example does not, and "ends with
// flutterwave.com" matched both. Fail closed — a URL we cannot vouch for is no URL at all.
internal static class FlutterwaveCheckoutUrls
{
    public const string RootDomain = "flutterwave.com";

    public static string? Canonical(string? url)
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out Uri? target)
            || target.Scheme != Uri.UriSchemeHttps
            || !target.IsDefaultPort
            || !string.IsNullOrEmpty(target.UserInfo))
        {
            return null;
        }

        // IdnHost gives the ASCII (punycode) form, so Unicode hosts are compared as encoded.
        string host = target.IdnHost;
        // The leading dot keeps a host such as notflutterwave.com from matching.
        bool flutterwave = string.Equals(host, RootDomain, StringComparison.OrdinalIgnoreCase)
            || host.EndsWith("." + RootDomain, StringComparison.OrdinalIgnoreCase);

        return flutterwave ? target.AbsoluteUri : null;
    }
}
