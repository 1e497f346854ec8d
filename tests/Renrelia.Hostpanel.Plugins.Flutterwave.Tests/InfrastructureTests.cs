/*
 * These tests drive FlutterwaveApiClient against Answering, a handler that gives one fixed status
 * and body for every request. They check how each kind of answer becomes a result or a
 * FlutterwaveFailureKind. They also pin the exact JSON of a checkout request and the limits of
 * FlutterwaveWebhookReader. No gateway or settings are involved here.
 */
using System.Net;
using System.Text;
using Hostpanel.Sdk.Plugins.Http;
using Hostpanel.Sdk.Plugins.Payment;
using Microsoft.Extensions.Logging.Abstractions;
using Renrelia.Hostpanel.Plugins.Flutterwave.Domain;
using Renrelia.Hostpanel.Plugins.Flutterwave.Domain.Enums;
using Renrelia.Hostpanel.Plugins.Flutterwave.Infrastructure;
using Renrelia.Hostpanel.Plugins.Flutterwave.Infrastructure.Configuration;
using Renrelia.Hostpanel.Plugins.Flutterwave.Infrastructure.Exceptions;

namespace Renrelia.Hostpanel.Plugins.Flutterwave.Tests;

/// <summary>The client's failure kinds, the checkout body and the webhook reader.</summary>
public sealed class InfrastructureTests
{
    /// <summary>
    /// This is the smallest success envelope, and it holds a transaction with id 1.
    /// </summary>
    private const string Transaction = """{"status":"success","data":{"id":1}}""";

    [Fact]
    public async Task A_400_means_no_transaction_on_verify_and_no_refunds_on_listing()
    {
        // FlutterwaveStandIn also answers 400 for a reference with no transaction and for a
        // transaction with no refunds. The client reads that as "none" rather than as a failure.
        Assert.Null(await Client(HttpStatusCode.BadRequest).FindTransactionAsync("hp-x", default));
        Assert.Empty(await Client(HttpStatusCode.BadRequest).ListRefundsAsync(1, default));
    }

    [Theory]
    [InlineData(401, "Refused")]
    [InlineData(429, "RateLimited")]
    [InlineData(503, "ServerError")]
    [InlineData(302, "RedirectedAway")]
    public async Task A_failure_status_gives_its_kind(int status, string kind)
    {
        var error = await Assert.ThrowsAsync<FlutterwaveApiException>(
            () => Client((HttpStatusCode)status).FindTransactionByIdAsync(1, default));

        Assert.Equal(kind, error.Kind.ToString());
    }

    [Fact]
    public async Task An_answer_from_another_host_too_long_or_not_a_success_is_refused()
    {
        async Task<FlutterwaveFailureKind> KindOf(FlutterwaveApiClient client) =>
            (await Assert.ThrowsAsync<FlutterwaveApiException>(() => client.FindTransactionByIdAsync(1, default))).Kind;

        // Answering rewrites RequestMessage, so the answer seems to come from a host that only
        // begins with api.flutterwave.com.
        Assert.Equal(FlutterwaveFailureKind.RedirectedAway,
            await KindOf(Client(HttpStatusCode.OK, Transaction, "https://api.flutterwave.com.example/v3")));
        // One byte past the cap, since the envelope alone already has bytes.
        Assert.Equal(FlutterwaveFailureKind.UnreadableAnswer,
            await KindOf(Client(HttpStatusCode.OK, Transaction + new string(' ', FlutterwaveApiClient.MaxResponseBytes))));
        // A 200 status whose envelope says "error" is still refused.
        Assert.Equal(FlutterwaveFailureKind.Refused,
            await KindOf(Client(HttpStatusCode.OK, Transaction.Replace("success", "error"))));
    }

    [Fact]
    public async Task A_refund_list_of_more_than_one_page_is_refused()
    {
        // A list that reports a second page is refused rather than read as complete.
        var client = Client(HttpStatusCode.OK, """{"status":"success","data":[],"meta":{"page_info":{"total_pages":2}}}""");

        var error = await Assert.ThrowsAsync<FlutterwaveApiException>(() => client.ListRefundsAsync(1, default));

        Assert.Equal(FlutterwaveFailureKind.IncompleteRefundList, error.Kind);
    }

    [Fact]
    public void The_checkout_body_leaves_out_empty_customizations_and_payment_options()
    {
        // 150000 minor naira becomes 1500.00. The blank description, blank last field and all-null
        // checkout settings leave no customizations or payment_options keys.
        var body = FlutterwaveRequests.CreatePayment(
            new PaymentInstruction("INV-1", 150000, null, "https://shop.example/back", " ", "payer@example.com", null, " "),
            "hp-INV-1-20261215100000", new FlutterwaveCurrency("NGN", "566"), "payer@example.com",
            new FlutterwaveCheckoutSettings(null, null, null));

        // The customer name and phonenumber are written as null rather than left out.
        // session_duration is 15 even though no setting gives it.
        Assert.Equal(
            """{"tx_ref":"hp-INV-1-20261215100000","amount":1500.00,"currency":"NGN","redirect_url":"https://shop.example/back","customer":{"email":"payer@example.com","name":null,"phonenumber":null},"configurations":{"session_duration":15},"meta":{"order_number":"INV-1"}}""",
            body);
    }

    [Theory]
    [InlineData("not json")]
    [InlineData("""{"data":{"tx_ref":"hp-INV-1-20261215100000"}}""")]
    [InlineData("""{"event":"charge.completed","data":{}}""")]
    public void The_webhook_reader_refuses_a_body_that_is_not_an_event(string body) =>
        Assert.Null(new FlutterwaveWebhookReader().Read(Encoding.UTF8.GetBytes(body)));

    [Fact]
    public void The_webhook_reader_refuses_a_body_over_its_cap()
    {
        var body = """{"event":"charge.completed","data":{"tx_ref":"hp-INV-1-20261215100000"}}""";
        // The body is ASCII, so padding to MaxBodyBytes characters makes exactly MaxBodyBytes
        // bytes.
        var padded = body.PadRight(FlutterwaveWebhookReader.MaxBodyBytes);

        Assert.NotNull(new FlutterwaveWebhookReader().Read(Encoding.UTF8.GetBytes(padded)));
        // One byte over the cap gives null, even though the event itself is valid.
        Assert.Null(new FlutterwaveWebhookReader().Read(Encoding.UTF8.GetBytes(padded + " ")));
    }

    /// <summary>
    /// The HttpClient has no base address, so the client's own requests must carry full URIs.
    /// PluginHttp gets the system clock.
    /// </summary>
    private static FlutterwaveApiClient Client(HttpStatusCode status, string body = "{}", string? answeredFrom = null) =>
        new(new HttpClient(new Answering(status, body, answeredFrom)), new FlutterwaveClientOptions(Harness.SecretKey),
            NullLogger.Instance, new PluginHttp(TimeProvider.System));

    /// <summary>Answers every request with one status and body, as from the requested host or the one given.</summary>
    private sealed class Answering(HttpStatusCode status, string body, string? answeredFrom) : HttpMessageHandler
    {
        /// <summary>
        /// Setting RequestMessage to another URI is how a redirect shows here, since the client
        /// judges the answer by the request that came back with it.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct) =>
            Task.FromResult(new HttpResponseMessage(status)
            {
                RequestMessage = answeredFrom is null ? request : new HttpRequestMessage(request.Method, answeredFrom),
                Content = new StringContent(body),
            });
    }
}
