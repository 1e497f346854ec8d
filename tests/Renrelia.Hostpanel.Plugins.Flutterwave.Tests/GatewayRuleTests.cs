/*
 * These tests drive FlutterwavePaymentGateway through Harness, against FlutterwaveStandIn, to show
 * where it refuses and which branch it takes. The expected ids come from the store behind
 * FlutterwaveStandIn, which numbers transactions and refunds from 1 in the order they are made.
 * Checkout errors come as ArgumentException for a bad return URL and InvalidOperationException for
 * everything else. Webhook refusals come back as status codes rather than exceptions.
 */
using Hostpanel.Sdk.Plugins.Endpoints;
using Hostpanel.Sdk.Plugins.Payment;

namespace Renrelia.Hostpanel.Plugins.Flutterwave.Tests;

/// <summary>The refusals and branches the jobs rest on, through the gateway.</summary>
public sealed class GatewayRuleTests
{
    private const string Issued = "hp-INV-1-20261215100000";

    private readonly Harness _harness = new();

    /// <summary>
    /// Each row changes one setting from Harness's defaults, and any one of them is enough for a
    /// refusal. These include a capitalised mode, a live key in test mode, a blank key, a lowercase
    /// code, and a repeated or refused list entry.
    /// </summary>
    [Theory]
    [InlineData("mode", "Live")]
    [InlineData("secret_key", "FLWSECK-live-1")]
    [InlineData("secret_key", " ")]
    [InlineData("currency", "ngn")]
    [InlineData("additional_currencies", "GHS, ABC")]
    [InlineData("additional_currencies", "GHS, GHS")]
    [InlineData("payment_options", "card,Ussd")]
    [InlineData("payment_options", "card,card")]
    [InlineData("checkout_logo", "http://shop.example/logo.png")]
    public async Task Checkout_is_refused_on_a_bad_setting(string key, string value)
    {
        // The payment asks for currency "566", the numeric code Naira carries in DomainRuleTests.
        // So only the changed setting decides the result.
        var harness = new Harness((key, value));

        await Assert.ThrowsAsync<InvalidOperationException>(
            () => harness.Gateway.CreatePaymentAsync(harness.Payment(currency: "566"), default));
    }

    [Fact]
    public async Task Checkout_is_refused_for_a_plain_http_return_a_named_email_or_a_currency_not_accepted()
    {
        var payment = _harness.Payment();

        await Assert.ThrowsAsync<ArgumentException>(() => _harness.Gateway.CreatePaymentAsync(
            payment with { ReturnUrl = "http://shop.example/back" }, default));
        await Assert.ThrowsAsync<InvalidOperationException>(() => _harness.Gateway.CreatePaymentAsync(
            payment with { PayerEmail = "Payer <payer@example.com>" }, default));
        await Assert.ThrowsAsync<InvalidOperationException>(() => _harness.Gateway.CreatePaymentAsync(
            payment with { Currency = "978" }, default));
    }

    [Fact]
    public async Task Refunds_are_capped_at_what_was_paid_counting_only_refunds_that_stand()
    {
        // The flow is: 10000 paid, 7000 refunded as refund 1, and 3000 left.
        var reference = await _harness.PaidAsync(10000);
        var first = await _harness.Gateway.RefundAsync(reference, 7000, default);

        // 3001 is one more than the 3000 left.
        await Assert.ThrowsAsync<InvalidOperationException>(() => _harness.Gateway.RefundAsync(reference, 3001, default));
        _harness.StandIn.SettleRefund(long.Parse(first), "failed");
        // Once refund 1 has failed, the whole 10000 is free again, and the new refund gets id 2.
        Assert.Equal("2", await _harness.Gateway.RefundAsync(reference, 10000, default));
    }

    [Fact]
    public async Task Refunds_are_refused_for_bad_input_and_for_a_transaction_not_of_this_payment()
    {
        // This makes transaction 1 for this reference, transaction 2 for a second order, and a
        // third order never paid.
        var reference = await _harness.PaidAsync();
        await _harness.PaidAsync();
        var unpaid = await _harness.CheckoutAsync();

        Task Refund(RefundInstruction instruction) =>
            _harness.Gateway.RefundAsync(instruction, default);

        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => _harness.Gateway.RefundAsync(reference, 0, default));
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => Refund(Harness.Refund(reference, 1, alreadyRefundedMinor: -1)));
        // "1,0" is not read as a plain id. "2" is a real transaction, but it belongs to the second
        // order.
        await Assert.ThrowsAsync<InvalidOperationException>(() => Refund(Harness.Refund(reference, 1, transactionId: "1,0")));
        await Assert.ThrowsAsync<InvalidOperationException>(() => Refund(Harness.Refund(reference, 1, transactionId: "2")));
        await Assert.ThrowsAsync<InvalidOperationException>(() => Refund(Harness.Refund(unpaid, 1)));
        Assert.Equal("1", await _harness.Gateway.RefundAsync(reference, 1, default));
    }

    [Fact]
    public async Task Refund_state_is_refused_for_a_reference_that_is_no_listed_refund()
    {
        var reference = await _harness.PaidAsync();
        await _harness.Gateway.RefundAsync(reference, 1, default);

        // The refund is listed as 1. Neither the panel's refund id r1 nor an unlisted 2 finds it,
        // even with no refund id in the instruction.
        foreach (var refundReference in new[] { "r1", "2" })
        {
            await Assert.ThrowsAsync<InvalidOperationException>(() => _harness.Gateway.GetRefundStateAsync(
                Harness.Refund(reference, 0, null), refundReference, default));
        }
    }

    [Fact]
    public async Task Webhook_is_refused_for_a_wrong_or_missing_hash_and_for_an_unreadable_body()
    {
        var body = $$$"""{"event":"charge.completed","data":{"tx_ref":"{{{Issued}}}"}}""";

        // A wrong hash and a missing header both get 401.
        Assert.Equal(401, (await _harness.WebhookAsync("hash-2", body)).StatusCode);
        Assert.Equal(401, (await _harness.WebhookAsync(null, body)).StatusCode);
        // With webhook_secret_hash set to null, even an empty header gets 401.
        Assert.Equal(401, (await new Harness(("webhook_secret_hash", null)).WebhookAsync("", body)).StatusCode);
        // The right hash with no tx_ref gets 400.
        Assert.Equal(400, (await _harness.WebhookAsync(Harness.Hash, """{"event":"charge.completed","data":{}}""")).StatusCode);
    }

    [Fact]
    public async Task Webhook_names_no_payment_for_another_event_or_a_reference_never_issued()
    {
        // Another event, or a reference not in the issued form, is acknowledged with a bare 200
        // that names no order.
        Assert.Equal(new PluginReply(200), await _harness.WebhookAsync(Harness.Hash,
            $$$"""{"event":"transfer.completed","data":{"tx_ref":"{{{Issued}}}"}}"""));
        Assert.Equal(new PluginReply(200), await _harness.WebhookAsync(Harness.Hash,
            """{"event":"charge.completed","data":{"tx_ref":"ORDER-1"}}"""));
    }
}
