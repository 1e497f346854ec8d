namespace Renrelia.Hostpanel.Plugins.Flutterwave.Domain.Enums;

/// <summary>A transaction's status word, read; any word but these two is Unknown.</summary>
internal enum FlutterwaveTransactionStatus
{
    Unknown,
    Successful,
    Failed,
}
