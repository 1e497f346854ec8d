using Renrelia.Hostpanel.Plugins.Flutterwave.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Flutterwave.Infrastructure.Exceptions;

/// <summary>
/// A Flutterwave request that did not produce a usable answer. The kind tells the
/// caller what kind of failure it was; callers key on the kind, never on the
/// message text.
/// </summary>
internal sealed class FlutterwaveApiException : Exception
{
    /// <summary>
    /// httpStatus defaults to 0, which stands for no known status, as after a transport fault.
    /// </summary>
    public FlutterwaveApiException(string operation, FlutterwaveFailureKind kind, int httpStatus = 0)
        : base(BuildMessage(operation, kind, httpStatus))
    {
        Kind = kind;
        HttpStatus = httpStatus;
    }

    /// <summary>The kind of failure that stopped the request.</summary>
    public FlutterwaveFailureKind Kind { get; }

    /// <summary>The HTTP status that stopped the request, or 0 when it is not known,
    /// as with a transport fault.</summary>
    public int HttpStatus { get; }

    private static string BuildMessage(string operation, FlutterwaveFailureKind kind, int httpStatus)
    {
        // A kind with no arm here makes the constructor throw. Every new FailureKind needs its own
        // arm before it is raised.
        var reason = kind switch
        {
            FlutterwaveFailureKind.Transport => "no usable response",
            FlutterwaveFailureKind.Refused or FlutterwaveFailureKind.NotFound
                or FlutterwaveFailureKind.NoRefunds or FlutterwaveFailureKind.RateLimited
                or FlutterwaveFailureKind.ServerError => $"HTTP {httpStatus}",
            FlutterwaveFailureKind.UnreadableAnswer => "unreadable answer",
            FlutterwaveFailureKind.IncompleteRefundList => "the refund list is incomplete",
            FlutterwaveFailureKind.RefundNotDone => "the refund was not made",
            FlutterwaveFailureKind.RedirectedAway => "the answer did not come from the Flutterwave API",
            _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, "The failure kind is not defined."),
        };

        // The message is built only from the operation label, the kind and the status, never from
        // response text.
        return $"Flutterwave {operation} failed: {reason}.";
    }
}
