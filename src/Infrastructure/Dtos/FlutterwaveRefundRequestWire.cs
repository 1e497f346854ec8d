using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.Flutterwave.Infrastructure.Dtos;

// The JSON body of a refund request, wire-shaped like the response.
internal sealed record FlutterwaveRefundRequestWire(
    [property: JsonPropertyName("amount")] decimal Amount,
    [property: JsonPropertyName("comments")] string? Comments);
