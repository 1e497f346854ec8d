// Stand-in for the host panel's plug-in SDK: only the members the plug-in calls.
namespace Hostpanel.Sdk.Plugins.Payment;

/// <summary>A gateway the panel takes payments and refunds through. Amounts are in minor units.</summary>
public interface IPaymentPlugin
{
    /// <summary>The ISO 4217 numeric code of the plug-in's own currency.</summary>
    string CurrencyCode { get; }

    bool AcceptsCurrency(string currencyNumeric);

    Task<PaymentSession> CreatePaymentAsync(PaymentInstruction instruction, CancellationToken ct);

    Task<GatewayPaymentStatus> GetStatusAsync(string gatewayOrderId, CancellationToken ct);

    Task<string> RefundAsync(string gatewayOrderId, long amountMinor, CancellationToken ct);

    Task<string> RefundAsync(RefundInstruction instruction, CancellationToken ct);
}
