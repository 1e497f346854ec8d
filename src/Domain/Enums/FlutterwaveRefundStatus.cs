namespace Renrelia.Hostpanel.Plugins.Flutterwave.Domain.Enums;

/// <summary>A refund's status word, read; a word FlutterwaveStatusWords does not list is Unknown.</summary>
internal enum FlutterwaveRefundStatus
{
    Unknown,
    Completed,
    CompletedBankTransfer,
    CompletedMomo,
    CompletedMpgs,
    CompletedOffline,
    CompletedPreauth,
    PendingMomo,
    PendingBankTransfer,
    PendingMpgs,
    Processing,
    Failed,
}
