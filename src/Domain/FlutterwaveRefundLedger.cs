using Hostpanel.Sdk.Plugins.Enums;
using Renrelia.Hostpanel.Plugins.Flutterwave.Domain.Enums;
using System;
using System.Collections.Generic;

namespace Renrelia.Hostpanel.Plugins.Flutterwave.Domain;

internal static class FlutterwaveRefundLedger
{
    private const string CommentLead = "Hostpanel refund";

    /// <summary>
    /// The comment a refund carries: the lead, which never changes, followed by the
    /// refund's identifier, so the refund can be recognised later without keeping it.
    /// </summary>
    /// <param name="refundId">The refund's identifier; <see langword="null" /> for the lead alone.</param>
    /// <returns>The comment.</returns>
    public static string CommentFor(string? refundId)
    {
        // Null gives the bare lead, which matches no stamped refund's comment.
        if (refundId is null)
            return CommentLead;

        // An empty or blank identifier throws, so a stamped comment always ends in one, e.g.
        // "Hostpanel refund r42".
        ArgumentException.ThrowIfNullOrWhiteSpace(refundId);

        return $"{CommentLead} {refundId}";
    }

    /// <summary>
    /// Whether a refund the provider lists still stands.
    /// </summary>
    /// <param name="status">The refund's status.</param>
    /// <returns><see langword="true" /> when it stands.</returns>
    public static bool IsAccepted(FlutterwaveRefundStatus status) => status switch
    {
        FlutterwaveRefundStatus.Unknown or FlutterwaveRefundStatus.Failed => false,
        FlutterwaveRefundStatus.Completed or FlutterwaveRefundStatus.CompletedBankTransfer
            or FlutterwaveRefundStatus.CompletedMomo or FlutterwaveRefundStatus.CompletedMpgs
            or FlutterwaveRefundStatus.CompletedOffline or FlutterwaveRefundStatus.CompletedPreauth
            or FlutterwaveRefundStatus.PendingMomo or FlutterwaveRefundStatus.PendingBankTransfer
            or FlutterwaveRefundStatus.PendingMpgs or FlutterwaveRefundStatus.Processing => true,
        _ => throw new ArgumentOutOfRangeException(nameof(status), status, "The status is not a defined status.")
    };

    /// <summary>The state Hostpanel reads a refund of that status as being in.</summary>
    /// <param name="status">The refund's status.</param>
    /// <returns>The state.</returns>
    public static PaymentRefundState StateOf(FlutterwaveRefundStatus status) => status switch
    {
        FlutterwaveRefundStatus.CompletedBankTransfer or FlutterwaveRefundStatus.CompletedMomo
            or FlutterwaveRefundStatus.CompletedMpgs or FlutterwaveRefundStatus.CompletedOffline
            or FlutterwaveRefundStatus.CompletedPreauth => PaymentRefundState.Completed,
        FlutterwaveRefundStatus.Failed => PaymentRefundState.Failed,
        FlutterwaveRefundStatus.Unknown or FlutterwaveRefundStatus.Completed
            or FlutterwaveRefundStatus.PendingMomo or FlutterwaveRefundStatus.PendingBankTransfer
            or FlutterwaveRefundStatus.PendingMpgs or FlutterwaveRefundStatus.Processing => PaymentRefundState.Pending,
        _ => throw new ArgumentOutOfRangeException(nameof(status), status, "The status is not a defined status.")
    };

    /// <summary>The refunds already standing behind the transaction, and the comment the new refund would carry.</summary>
    /// <param name="listed">Every refund Flutterwave lists.</param>
    /// <param name="transactionId">The transaction the refunds are against.</param>
    /// <param name="currency">The currency the refunds read back are minor units of.</param>
    /// <param name="refundId">The refund about to be recorded; <see langword="null" />, for the comment's lead.</param>
    /// <param name="alreadyRefundedMinor">Hostpanel's own running total for the order, in minor units.</param>
    /// <param name="amountMinor">The amount of the refund about to be recorded, in minor units.</param>
    /// <returns>What the refunds say.</returns>
    public static FlutterwaveRefundHistory Read(IReadOnlyList<FlutterwaveRefund> listed, long transactionId,
        FlutterwaveCurrency currency, string? refundId, long alreadyRefundedMinor, long amountMinor)
    {
        var comment = refundId is null ? null : CommentFor(refundId);
        // Summed in Int128, so adding long amounts cannot overflow.
        var refundedMinor = Int128.Zero;
        FlutterwaveRefund? earlier = null, stamped = null;

        foreach (var refund in listed)
        {
            // A refund with no transaction cannot be ruled out as this one's, so the whole reading
            // fails.
            if (refund.TransactionId is not { } refundTransactionId)
                throw Unreadable();

            // Refunds of other transactions and failed refunds are skipped before any further
            // check, so their gaps never fail the reading.
            if (refundTransactionId != transactionId || refund.Status is FlutterwaveRefundStatus.Failed)
                continue;

            // An Unknown status, a missing id or an amount that does not convert throws rather
            // than leaving the total short.
            if (!IsAccepted(refund.Status) || refund.Id is not { } refundIdentifier
                || FlutterwaveAmounts.ToMinor(refund.Amount, currency) is not { } refundAmountMinor)
                throw Unreadable();

            refundedMinor += refundAmountMinor;

            // earlier ends as the counted refund with the highest id.
            if (earlier?.Id is not { } earlierIdentifier || earlierIdentifier < refundIdentifier)
                earlier = refund;

            // stamped is the highest-id refund whose comment matches this refund's exactly,
            // meaning this refund was already sent.
            if (comment is not null && string.Equals(refund.Comment, comment, StringComparison.Ordinal)
                && (stamped?.Id is not { } stampedIdentifier || stampedIdentifier < refundIdentifier))
                stamped = refund;
        }

        // With 3000 listed, 1000 already counted and 2000 new, 3000 >= 3000 holds, so the latest
        // refund stands for this one.
        var whollyRefunded = refundId is not null
            && refundedMinor >= (Int128)alreadyRefundedMinor + amountMinor;
        // A stamped match wins; with no refundId neither candidate is chosen.
        var chosen = stamped ?? (whollyRefunded ? earlier : null);

        return new FlutterwaveRefundHistory(chosen?.Id?.ToString(System.Globalization.CultureInfo.InvariantCulture),
            chosen?.Status,
            refundedMinor);
    }

    /// <summary>The transaction's refunds cannot be read exactly.</summary>
    /// <returns>The condition the reading fails with.</returns>
    private static InvalidOperationException Unreadable() =>
        new("Flutterwave: the refunds of the transaction cannot be read exactly, " +
            "so no refund is sent.");
}
