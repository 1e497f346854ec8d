using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.Flutterwave.Infrastructure.Dtos;

/// <summary>The URL of the hosted page the payer is sent to.</summary>
internal sealed record FlutterwaveCheckoutWire(
    [property: JsonPropertyName("link")] string Link);
