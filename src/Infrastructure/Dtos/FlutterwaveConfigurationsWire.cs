using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.Flutterwave.Infrastructure.Dtos;

/// <summary>How the hosted payment session is presented.</summary>
/// <param name="SessionDuration">How long, in minutes, the hosted payment stays usable.</param>
internal sealed record FlutterwaveConfigurationsWire(
    [property: JsonPropertyName("session_duration")] int SessionDuration);
