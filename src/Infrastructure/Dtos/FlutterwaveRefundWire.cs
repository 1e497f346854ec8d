using System.Text.Json.Serialization;
using Renrelia.Hostpanel.Plugins.Flutterwave.Domain;

namespace Renrelia.Hostpanel.Plugins.Flutterwave.Infrastructure.Dtos;

// A refund on the wire; everything nullable, because the API's copy is not ours to trust.
internal sealed record FlutterwaveRefundWire(
    [property: JsonPropertyName("id")] long? Id,
    [property: JsonPropertyName("transaction_id")] long? TransactionId,
    [property: JsonPropertyName("status")] string? Status,
    [property: JsonPropertyName("amount_refunded")] decimal? AmountRefunded,
    [property: JsonPropertyName("comment")] string? Comment)
{
    /// <summary>
    /// Nulls pass through untouched and only the status word is translated here, so judging a
    /// missing field is left to the domain type.
    /// </summary>
    public FlutterwaveRefund ToDomain() =>
        new(Id, TransactionId, FlutterwaveStatusWords.ParseRefund(Status), AmountRefunded, Comment);
}
