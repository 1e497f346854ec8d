using System.Text.Json;
using Renrelia.Hostpanel.Plugins.Flutterwave.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Flutterwave.Domain;
using Renrelia.Hostpanel.Plugins.Flutterwave.Infrastructure.Dtos;

namespace Renrelia.Hostpanel.Plugins.Flutterwave.Infrastructure;

/// <summary>
/// Reads Flutterwave webhook notifications. The payload is tolerated rather than
/// relied on: a body that is not such a notification, or too large, is not an
/// event.
/// </summary>
internal sealed class FlutterwaveWebhookReader : IFlutterwaveWebhookReader
{
    /// <summary>
    /// The most bytes accepted from an incoming delivery; a larger one is not decoded.
    /// </summary>
    public const int MaxBodyBytes = 64 * 1024;

    /// <inheritdoc />
    public FlutterwaveWebhookEvent? Read(ReadOnlyMemory<byte> body)
    {
        // Size is checked before parsing, so a body over 65,536 bytes is never decoded.
        if (body.Length > MaxBodyBytes)
        {
            return null;
        }

        FlutterwaveWebhookWire? wire;
        try
        {
            // A body of JSON null yields a null wire without an exception; the check below handles
            // it.
            wire = JsonSerializer.Deserialize<FlutterwaveWebhookWire>(body.Span);
        }
        catch (JsonException)
        {
            return null;
        }

        // Both an event name and a data reference are required. Anything short of that is not an
        // event, and no exception is raised.
        if (string.IsNullOrWhiteSpace(wire?.Event) || string.IsNullOrWhiteSpace(wire.Data?.Reference))
        {
            return null;
        }

        return new FlutterwaveWebhookEvent(wire.Event, wire.Data.Reference);
    }
}
