namespace Renrelia.Hostpanel.Plugins.Flutterwave.Application;

/// <summary>A successful transaction that belongs to the payment, with what it charged in minor units.</summary>
internal sealed record FlutterwavePaidTransaction(long TransactionId, long PaidMinor);
