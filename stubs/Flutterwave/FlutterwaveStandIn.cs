// Stand-in for Flutterwave's API (Flutterwave Standard, v3): an in-process HttpMessageHandler that
// keeps checkouts, transactions and refunds in memory and computes every answer from what it was
// sent. It serves https://api.flutterwave.com only, and nothing here reaches the network.
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Web;

namespace Flutterwave.StandIn;

public sealed class FlutterwaveStandIn : HttpMessageHandler
{
    private const string ApiHost = "api.flutterwave.com";
    private const string CheckoutPage = "https://checkout.flutterwave.com/v3/hosted/pay/";

    private static readonly JsonSerializerOptions Json = new() { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower };

    private readonly string _secretKey;
    private readonly object _gate = new();
    private readonly Dictionary<string, Checkout> _checkouts = new(StringComparer.Ordinal);
    private readonly List<Transaction> _transactions = [];
    private readonly List<Refund> _refunds = [];

    /// <param name="secretKey">The only key its Bearer header accepts.</param>
    public FlutterwaveStandIn(string secretKey) => _secretKey = secretKey;

    /// <summary>The payer pays on the hosted page: a successful transaction; gives its id.</summary>
    public long Pay(string txRef) => Charge(txRef, "successful");

    /// <summary>The payer's card is declined on the hosted page: a failed transaction; gives its id.</summary>
    public long Decline(string txRef) => Charge(txRef, "failed");

    /// <summary>Flutterwave moves a refund on, to a word such as "completed-offline" or "failed".</summary>
    public void SettleRefund(long refundId, string status)
    {
        lock (_gate)
        {
            var index = _refunds.FindIndex(r => r.Id == refundId);
            if (index < 0)
            {
                throw new InvalidOperationException($"There is no refund {refundId}.");
            }

            _refunds[index] = _refunds[index] with { Status = status };
        }
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        var uri = request.RequestUri!;
        if (uri.Scheme != Uri.UriSchemeHttps || uri.Host != ApiHost)
        {
            throw new HttpRequestException($"The stand-in serves https://{ApiHost} only.");
        }

        var body = request.Content is null ? null : await request.Content.ReadAsStringAsync(ct);
        var authorized = request.Headers.Authorization is { Scheme: "Bearer" } auth && auth.Parameter == _secretKey;
        (HttpStatusCode Status, string Message, object? Data, object? Meta) answer;
        lock (_gate)
        {
            answer = authorized ? Answer(request.Method, uri, body) : (HttpStatusCode.Unauthorized, "Invalid authorization key", null, null);
        }

        var envelope = new
        {
            Status = answer.Status == HttpStatusCode.OK ? "success" : "error",
            answer.Message,
            answer.Data,
            answer.Meta,
        };
        return new HttpResponseMessage(answer.Status)
        {
            RequestMessage = request,
            Content = new StringContent(JsonSerializer.Serialize(envelope, Json), Encoding.UTF8, "application/json"),
        };
    }

    private (HttpStatusCode, string, object?, object?) Answer(HttpMethod method, Uri uri, string? body)
    {
        var path = uri.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries);
        var query = HttpUtility.ParseQueryString(uri.Query);
        try
        {
            return (method.Method, path) switch
            {
                ("POST", ["v3", "payments"]) => CreateCheckout(body),
                ("GET", ["v3", "transactions", "verify_by_reference"]) =>
                    Found(_transactions.LastOrDefault(t => t.TxRef == query["tx_ref"]), HttpStatusCode.BadRequest),
                ("GET", ["v3", "transactions", var id, "verify"]) =>
                    Found(_transactions.FirstOrDefault(t => t.Id.ToString() == id), HttpStatusCode.NotFound),
                ("GET", ["v3", "refunds"]) => ListRefunds(query["id"]),
                ("POST", ["v3", "transactions", var id, "refund"]) => CreateRefund(id, body),
                _ => (HttpStatusCode.NotFound, "No such endpoint", null, null),
            };
        }
        catch (Exception error) when (error is InvalidOperationException or FormatException)
        {
            // A field of the wrong JSON type.
            return Refused("The body is not readable");
        }
    }

    private (HttpStatusCode, string, object?, object?) CreateCheckout(string? body)
    {
        var sent = Parse(body);
        var txRef = sent?["tx_ref"]?.GetValue<string>();
        var amount = sent?["amount"]?.GetValue<decimal>() ?? 0M;
        var currency = sent?["currency"]?.GetValue<string>();
        if (string.IsNullOrEmpty(txRef) || _checkouts.ContainsKey(txRef) || amount <= 0M || string.IsNullOrEmpty(currency)
            || string.IsNullOrEmpty(sent?["redirect_url"]?.GetValue<string>())
            || string.IsNullOrEmpty(sent?["customer"]?["email"]?.GetValue<string>()))
        {
            return Refused("A new tx_ref, a positive amount, currency, redirect_url and customer.email are required");
        }

        _checkouts[txRef] = new Checkout(amount, currency);
        var link = CheckoutPage + Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));
        return (HttpStatusCode.OK, "Hosted Link", new { Link = link }, null);
    }

    private (HttpStatusCode, string, object?, object?) ListRefunds(string? transactionId)
    {
        var listed = _refunds.Where(r => r.TransactionId.ToString() == transactionId).ToList();
        return listed.Count == 0
            ? Refused("No refunds found")
            : (HttpStatusCode.OK, "Refunds fetched", listed,
                new { PageInfo = new { Total = listed.Count, CurrentPage = 1, TotalPages = 1 } });
    }

    private (HttpStatusCode, string, object?, object?) CreateRefund(string transactionId, string? body)
    {
        var sent = Parse(body);
        var amount = sent?["amount"]?.GetValue<decimal>() ?? 0M;
        var transaction = _transactions.FirstOrDefault(t => t.Id.ToString() == transactionId);
        if (transaction is not { Status: "successful" })
        {
            return Refused("Only a successful transaction can be refunded");
        }

        // What is left counts every refund of the transaction that did not fail.
        var left = transaction.Amount - _refunds
            .Where(r => r.TransactionId == transaction.Id && r.Status != "failed")
            .Sum(r => r.AmountRefunded);
        if (amount <= 0M || amount > left)
        {
            return Refused("The amount is more than the transaction has left");
        }

        // "completed" means the refund is accepted; SettleRefund moves it on.
        var refund = new Refund(_refunds.Count + 1, transaction.Id, "completed", amount,
            sent?["comments"]?.GetValue<string>());
        _refunds.Add(refund);
        return (HttpStatusCode.OK, "Transaction refund initiated", refund, null);
    }

    private long Charge(string txRef, string status)
    {
        lock (_gate)
        {
            if (!_checkouts.TryGetValue(txRef, out var checkout))
            {
                throw new InvalidOperationException($"There is no checkout {txRef}.");
            }

            if (_transactions.Any(t => t.TxRef == txRef))
            {
                throw new InvalidOperationException($"The checkout {txRef} was already charged.");
            }

            // Ids here count up from 1 within one FlutterwaveStandIn, which is why tests expect
            // ids such as 1 and 2. Flutterwave itself assigns its own ids.
            var transaction = new Transaction(_transactions.Count + 1, txRef, status, checkout.Currency, checkout.Amount);
            _transactions.Add(transaction);
            return transaction.Id;
        }
    }

    private static (HttpStatusCode, string, object?, object?) Found(Transaction? transaction, HttpStatusCode none) =>
        transaction is null ? (none, "No transaction was found", null, null) : (HttpStatusCode.OK, "Transaction fetched", transaction, null);

    private static (HttpStatusCode, string, object?, object?) Refused(string message) =>
        (HttpStatusCode.BadRequest, message, null, null);

    private static JsonNode? Parse(string? body)
    {
        try
        {
            return body is null ? null : JsonNode.Parse(body);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private sealed record Checkout(decimal Amount, string Currency);

    private sealed record Transaction(long Id, string TxRef, string Status, string Currency, decimal Amount);

    private sealed record Refund(long Id, long TransactionId, string Status, decimal AmountRefunded, string? Comment);
}
