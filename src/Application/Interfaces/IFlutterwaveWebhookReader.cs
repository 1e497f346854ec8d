using Renrelia.Hostpanel.Plugins.Flutterwave.Domain;

namespace Renrelia.Hostpanel.Plugins.Flutterwave.Application.Interfaces;

/// <summary>Reads a webhook body; null when it is not an event this plug-in can read.</summary>
internal interface IFlutterwaveWebhookReader
{
    FlutterwaveWebhookEvent? Read(ReadOnlyMemory<byte> body);
}
