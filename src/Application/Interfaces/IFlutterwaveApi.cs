using Hostpanel.Sdk.Plugins.Payment;
using Renrelia.Hostpanel.Plugins.Flutterwave.Domain;

namespace Renrelia.Hostpanel.Plugins.Flutterwave.Application.Interfaces;

/// <summary>The Flutterwave Standard calls the gateway makes.</summary>
internal interface IFlutterwaveApi
{
    /// <summary>Starts a hosted checkout and gives the address of its page.</summary>
    Task<string> CreatePaymentAsync(
        PaymentInstruction instruction,
        string reference,
        FlutterwaveCurrency currency,
        string customerEmail,
        FlutterwaveCheckoutSettings checkout,
        CancellationToken ct);

    /// <summary>The transaction under the reference, or null when Flutterwave has none.</summary>
    Task<FlutterwaveTransaction?> FindTransactionAsync(string reference, CancellationToken ct);

    /// <summary>The transaction under the id, or null when Flutterwave has none.</summary>
    Task<FlutterwaveTransaction?> FindTransactionByIdAsync(long transactionId, CancellationToken ct);

    /// <summary>The transaction's refunds; empty when it has none.</summary>
    Task<IReadOnlyList<FlutterwaveRefund>> ListRefundsAsync(long transactionId, CancellationToken ct);

    Task<FlutterwaveRefund> CreateRefundAsync(
        long transactionId, FlutterwaveCurrency currency, long amountMinor, string comment, CancellationToken ct);
}
