using System.Globalization;

namespace Renrelia.Hostpanel.Plugins.Flutterwave.Infrastructure;

/// <summary>
/// The Flutterwave Standard endpoints this plugin uses, kept together in one place.
/// </summary>
internal static class FlutterwaveEndpoints
{
    /// <summary>The only host this plugin is permitted to contact.</summary>
    public const string Host = "api.flutterwave.com";

    /// <summary>The HTTPS origin of Flutterwave's API.</summary>
    public const string BaseAddress = "https://api.flutterwave.com";

    public const string Payments = "/v3/payments";
    public const string VerifyByReferencePath = "/v3/transactions/verify_by_reference";
    public const string Refunds = "/v3/refunds";

    private const string Transactions = "/v3/transactions";
    private const string RefundSegment = "refund";
    private const string VerifySegment = "verify";
    private const string ReferenceKey = "tx_ref";
    private const string TransactionIdKey = "id";

    /// <summary>
    /// The reference is escaped so characters such as &amp; or = cannot add query keys; "A&amp;B"
    /// becomes "tx_ref=A%26B".
    /// </summary>
    public static string VerifyByReference(string reference) =>
        $"{VerifyByReferencePath}?{ReferenceKey}={Uri.EscapeDataString(reference)}";

    /// <summary>
    /// Invariant formatting keeps the id as plain digits; 12345 gives
    /// "/v3/transactions/12345/verify".
    /// </summary>
    public static string VerifyById(long transactionId) =>
        $"{Transactions}/{transactionId.ToString(CultureInfo.InvariantCulture)}/{VerifySegment}";

    /// <summary>
    /// Listing filters /v3/refunds by query, while issuing a refund posts to the transaction's own
    /// path.
    /// </summary>
    public static string RefundsOf(long transactionId) =>
        $"{Refunds}?{TransactionIdKey}={transactionId.ToString(CultureInfo.InvariantCulture)}";

    public static string RefundOf(long transactionId) =>
        $"{Transactions}/{transactionId.ToString(CultureInfo.InvariantCulture)}/{RefundSegment}";
}
