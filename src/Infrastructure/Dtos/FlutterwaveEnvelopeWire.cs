using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.Flutterwave.Infrastructure.Dtos;

// Every answer's outer shape. Only a list carries meta, and only its page count is read.
internal sealed record FlutterwaveEnvelopeWire<T>(
    [property: JsonPropertyName("status")] string? Status,
    [property: JsonPropertyName("message")] string? Message,
    [property: JsonPropertyName("data")] T? Data,
    [property: JsonPropertyName("meta")] FlutterwaveEnvelopeMetaWire? Meta);

internal sealed record FlutterwaveEnvelopeMetaWire(
    [property: JsonPropertyName("page_info")] FlutterwavePageInfoWire? PageInfo);

internal sealed record FlutterwavePageInfoWire(
    [property: JsonPropertyName("total_pages")] int? TotalPages);
