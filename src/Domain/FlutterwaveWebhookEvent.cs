namespace Renrelia.Hostpanel.Plugins.Flutterwave.Domain;

/// <summary>Classified view of a verified Flutterwave webhook request.</summary>
/// <param name="Name">Event name from the verified body, empty when absent.</param>
/// <param name="Reference">Event reference, empty when absent.</param>
internal sealed record FlutterwaveWebhookEvent(string Name, string Reference)
{
    /// <summary>
    /// Event name of a completed charge; any comparison against it must use this exact text.
    /// </summary>
    public const string ChargeCompleted = "charge.completed";
}
