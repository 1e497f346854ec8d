using Renrelia.Hostpanel.Plugins.Flutterwave.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Flutterwave.Domain;

/// <summary>A transaction as Flutterwave's verify answer reports it.</summary>
/// <param name="Id">Flutterwave transaction id, absent when the answer leaves it out.</param>
/// <param name="Reference">Transaction reference, absent when the answer leaves it out.</param>
/// <param name="Status">Transaction status.</param>
/// <param name="CurrencyCode">ISO 4217 currency code.</param>
/// <param name="Amount">Transaction amount in major currency units.</param>
internal sealed record FlutterwaveTransaction(
    long? Id, string? Reference, FlutterwaveTransactionStatus Status, string? CurrencyCode, decimal? Amount);
