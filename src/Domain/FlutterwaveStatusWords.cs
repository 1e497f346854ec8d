using Renrelia.Hostpanel.Plugins.Flutterwave.Domain.Enums;
using System;
using System.Collections.Generic;

namespace Renrelia.Hostpanel.Plugins.Flutterwave.Domain;

internal static class FlutterwaveStatusWords
{
    /// <summary>
    /// Only these two words are read; any other, such as "pending", gives Unknown.
    /// </summary>
    private static readonly Dictionary<string, FlutterwaveTransactionStatus> TransactionWords = new(StringComparer.Ordinal)
    {
        ["successful"] = FlutterwaveTransactionStatus.Successful,
        ["failed"] = FlutterwaveTransactionStatus.Failed
    };

    /// <summary>
    /// A word missing here parses as Unknown, which IsAccepted refuses, so Read throws for that
    /// transaction until the word is added; "failed" parses as Failed, which Read skips.
    /// </summary>
    private static readonly Dictionary<string, FlutterwaveRefundStatus> RefundWords = new(StringComparer.Ordinal)
    {
        ["completed"] = FlutterwaveRefundStatus.Completed,
        ["completed-bank-transfer"] = FlutterwaveRefundStatus.CompletedBankTransfer,
        ["completed-momo"] = FlutterwaveRefundStatus.CompletedMomo,
        ["completed-mpgs"] = FlutterwaveRefundStatus.CompletedMpgs,
        ["completed-offline"] = FlutterwaveRefundStatus.CompletedOffline,
        ["completed-preauth"] = FlutterwaveRefundStatus.CompletedPreauth,
        ["pending-momo"] = FlutterwaveRefundStatus.PendingMomo,
        ["pending-bank-transfer"] = FlutterwaveRefundStatus.PendingBankTransfer,
        ["pending-mpgs"] = FlutterwaveRefundStatus.PendingMpgs,
        ["processing"] = FlutterwaveRefundStatus.Processing,
        ["failed"] = FlutterwaveRefundStatus.Failed
    };

    /// <summary>
    /// Ordinal on purpose: Flutterwave writes these words in lower case, so a word in any other case matches none of them.
    /// The result is <see cref="FlutterwaveTransactionStatus.Unknown"/> for no word at all and for a word not listed.
    /// </summary>
    /// <param name="word">The word the provider wrote.</param>
    /// <returns>The status the word names.</returns>
    public static FlutterwaveTransactionStatus ParseTransaction(string? word) =>
        word is not null && TransactionWords.TryGetValue(word, out var parsed)
            ? parsed
            : FlutterwaveTransactionStatus.Unknown;

    /// <summary>
    /// Ordinal on purpose: Flutterwave writes these words in lower case, so a word in any other case matches none of them.
    /// The result is <see cref="FlutterwaveRefundStatus.Unknown"/> for no word at all and for a word not listed.
    /// </summary>
    /// <param name="word">The word the provider wrote.</param>
    /// <returns>The status the word names.</returns>
    public static FlutterwaveRefundStatus ParseRefund(string? word) =>
        word is not null && RefundWords.TryGetValue(word, out var parsed)
            ? parsed
            : FlutterwaveRefundStatus.Unknown;
}
