using System.Globalization;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Payment;
using Renrelia.Hostpanel.Plugins.Flutterwave.Domain;
using Renrelia.Hostpanel.Plugins.Flutterwave.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Flutterwave.Application;

/// <summary>
/// Reads a transaction Flutterwave reported as the state of one payment. An answer is believed
/// only for the reference, currency and id that were asked for.
/// </summary>
internal static class FlutterwaveTransactionStatusMapper
{
    /// <summary>
    /// The transaction's id, when it is positive, is the one asked for (where one was), and the
    /// transaction carries the payment's reference and currency; else null.
    /// </summary>
    public static long? TransactionIdOf(
        FlutterwaveTransaction transaction, string gatewayOrderId, FlutterwaveCurrency currency, long? requestedId) =>
        transaction.Id is { } id && id > 0
        && (requestedId is null || requestedId == id)
        && string.Equals(transaction.Reference, gatewayOrderId, StringComparison.Ordinal)
        && string.Equals(transaction.CurrencyCode, currency.Alpha, StringComparison.Ordinal)
            ? id
            : null;

    /// <summary>The paid transaction, or null when it is not successful, not this payment's, or its amount does not convert.</summary>
    public static FlutterwavePaidTransaction? Paid(
        FlutterwaveTransaction? transaction, string gatewayOrderId, FlutterwaveCurrency currency) =>
        transaction is { Status: FlutterwaveTransactionStatus.Successful }
        && TransactionIdOf(transaction, gatewayOrderId, currency, null) is { } id
        && FlutterwaveAmounts.ToMinor(transaction.Amount, currency) is { } paidMinor
            ? new FlutterwavePaidTransaction(id, paidMinor)
            : null;

    public static FlutterwaveStatusReading Map(
        FlutterwaveTransaction? transaction, string gatewayOrderId, FlutterwaveCurrency settlementCurrency,
        DateTimeOffset now)
    {
        if (transaction?.Status is FlutterwaveTransactionStatus.Successful)
        {
            // A success that cannot be used stays pending rather than failed: the payer may have
            // paid, and the next reading may be usable.
            return Paid(transaction, gatewayOrderId, settlementCurrency) is { } paid
                ? new FlutterwaveStatusReading(
                    new GatewayPaymentStatus(
                        GatewayPaymentState.Paid,
                        paid.PaidMinor,
                        settlementCurrency.Numeric,
                        paid.TransactionId.ToString(CultureInfo.InvariantCulture)),
                    false)
                : new FlutterwaveStatusReading(new GatewayPaymentStatus(GatewayPaymentState.Pending), true);
        }

        if (transaction?.Status is FlutterwaveTransactionStatus.Failed
            && string.Equals(transaction.Reference, gatewayOrderId, StringComparison.Ordinal))
        {
            return new FlutterwaveStatusReading(new GatewayPaymentStatus(GatewayPaymentState.Failed), false);
        }

        // No charge yet: the payment expires once the hosted session and its settling time are over.
        var expired = FlutterwaveReferences.StartedAt(gatewayOrderId) is { } startedAt
            && FlutterwaveSessions.IsOver(startedAt, now);

        return new FlutterwaveStatusReading(
            new GatewayPaymentStatus(expired ? GatewayPaymentState.Expired : GatewayPaymentState.Pending), false);
    }
}
