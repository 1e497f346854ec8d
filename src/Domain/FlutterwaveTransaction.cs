using Renrelia.Hostpanel.Plugins.Flutterwave.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Flutterwave.Domain;

/// <summary>Flutterwave transaction payload extracted from a webhook.</summary>
/// <param name="Id">Flutterwave transaction id, absent for non-transactional events.</param>
/// <param name="Reference">Transaction reference, absent for non-transactional events.</param>
/// <param name="Status">Transaction status.</param>
/// <param name="CurrencyCode">ISO 4217 currency code.</param>
/// <param name="Amount">Transaction amount in major currency units.</param>
internal sealed record FlutterwaveTransaction(
    long? Id, string? Reference, FlutterwaveTransactionStatus Status, string? CurrencyCode, decimal? Amount);
