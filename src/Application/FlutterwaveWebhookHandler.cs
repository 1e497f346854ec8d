using Hostpanel.Sdk.Plugins.Endpoints;
using Renrelia.Hostpanel.Plugins.Flutterwave.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Flutterwave.Domain;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.Flutterwave.Application;

/// <summary>
/// Answers Flutterwave's webhook. A verified charge.completed only names the payment; the body is
/// never trusted for amount or state, which the panel reads again with GetStatusAsync.
/// </summary>
internal sealed class FlutterwaveWebhookHandler
{
    private const int Accepted = 200;
    private const int Unreadable = 400;
    private const int Unauthorized = 401;

    private readonly IFlutterwaveWebhookReader _reader;
    private readonly ILogger _logger;

    public FlutterwaveWebhookHandler(IFlutterwaveWebhookReader reader, ILogger logger)
    {
        _reader = reader;
        _logger = logger;
    }

    public Task<PluginReply> HandleAsync(PluginCall call, string? secretHash, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // The body is not read before the hash matches. An unset secret hash refuses every call.
        call.Headers.TryGetValue(FlutterwaveWebhookSignatures.HeaderName, out var presented);
        if (!FlutterwaveWebhookSignatures.Matches(secretHash, presented))
        {
            _logger.LogWarning("Flutterwave webhook refused: its hash does not match the configured one");
            return Task.FromResult(new PluginReply(Unauthorized));
        }

        var received = _reader.Read(call.Body);
        if (received is null)
        {
            _logger.LogWarning("Flutterwave webhook refused: the body is not an event that can be read");
            return Task.FromResult(new PluginReply(Unreadable));
        }

        // Another event, or a reference this plug-in never issues, is acknowledged so Flutterwave
        // stops sending it, and names no payment.
        if (!string.Equals(received.Name, FlutterwaveWebhookEvent.ChargeCompleted, StringComparison.Ordinal)
            || !FlutterwaveReferences.IsIssued(received.Reference))
        {
            _logger.LogInformation(
                "Flutterwave webhook for {Reference} names no payment of this plugin; nothing to do",
                received.Reference);
            return Task.FromResult(new PluginReply(Accepted));
        }

        _logger.LogInformation(
            "Flutterwave webhook: charge completed for {Reference}, the payment is read again", received.Reference);
        return Task.FromResult(new PluginReply(Accepted, received.Reference));
    }
}
