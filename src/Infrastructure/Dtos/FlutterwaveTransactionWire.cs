using System.Text.Json.Serialization;
using Renrelia.Hostpanel.Plugins.Flutterwave.Domain;

namespace Renrelia.Hostpanel.Plugins.Flutterwave.Infrastructure.Dtos;

// A transaction as the API sends it. Every field is nullable, because the API's copy is not ours to
// trust — a field it left out must be able to reach the domain and be refused there.
internal sealed record FlutterwaveTransactionWire(
    [property: JsonPropertyName("id")] long? Id,
    [property: JsonPropertyName("tx_ref")] string? Reference,
    [property: JsonPropertyName("status")] string? Status,
    [property: JsonPropertyName("currency")] string? Currency,
    [property: JsonPropertyName("amount")] decimal? Amount)
{
    /// <summary>
    /// Currency stays as the raw alpha text and Amount as the decimal sent; neither is looked up or
    /// converted to minor units here.
    /// </summary>
    public FlutterwaveTransaction ToDomain() =>
        new(Id, Reference, FlutterwaveStatusWords.ParseTransaction(Status), Currency, Amount);
}
