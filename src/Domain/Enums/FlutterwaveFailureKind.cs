namespace Renrelia.Hostpanel.Plugins.Flutterwave.Domain.Enums;

/// <summary>What kind of failure stopped a Flutterwave request; callers key on it, never on a message.</summary>
internal enum FlutterwaveFailureKind
{
    /// <summary>No usable response: unreachable or timed out.</summary>
    Transport,
    Refused,
    NotFound,
    /// <summary>A 400 on listing refunds: the transaction has none.</summary>
    NoRefunds,
    RateLimited,
    ServerError,
    UnreadableAnswer,
    /// <summary>The refunds span more than the one page that is read.</summary>
    IncompleteRefundList,
    RefundNotDone,
    /// <summary>The answer did not come from the Flutterwave API directly.</summary>
    RedirectedAway,
}
