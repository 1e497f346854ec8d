/*
 * One refund as listed; the ledger sums those on its transaction and fails when the transaction id
 * is null.
 */
using Renrelia.Hostpanel.Plugins.Flutterwave.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Flutterwave.Domain;

internal sealed record FlutterwaveRefund(
    long? Id,
    long? TransactionId,
    FlutterwaveRefundStatus Status,
    decimal? Amount,
    string? Comment);
