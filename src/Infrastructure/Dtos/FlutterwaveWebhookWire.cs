using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.Flutterwave.Infrastructure.Dtos;

// The delivery body. Just the envelope and the reference (the only fields we read). The reference is
// nullable here so that a notification without one deserializes cleanly and reaches the "no
// reference" branch of the processor, rather than throwing inside the deserializer.
internal sealed record FlutterwaveWebhookWire(
    [property: JsonPropertyName("event")] string Event,
    [property: JsonPropertyName("data")] FlutterwaveWebhookDataWire Data);

/// <summary>
/// Only tx_ref is bound here; the data object's other fields go unread, so their shape cannot break
/// this record.
/// </summary>
internal sealed record FlutterwaveWebhookDataWire([property: JsonPropertyName("tx_ref")] string? Reference);
