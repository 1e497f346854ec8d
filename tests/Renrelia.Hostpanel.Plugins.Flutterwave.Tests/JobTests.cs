/*
 * Drives the payment gateway through a Harness, one fact per job: currency acceptance, checkout,
 * payment status, refunds and webhooks. Each test creates checkouts or paid payments through the
 * harness, settles their outcome through StandIn and moves the harness Clock, then reads them back
 * through the gateway the way the panel calls it. xUnit builds a new class instance for every
 * fact, so each test starts from its own Harness.
 */
using Hostpanel.Sdk.Plugins.Endpoints;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Payment;

namespace Renrelia.Hostpanel.Plugins.Flutterwave.Tests;

/// <summary>One test a job, through the gateway as the panel uses it.</summary>
public sealed class JobTests
{
    /// <summary>
    /// Because each fact gets a fresh Harness, refund ids restart at "1" in every test.
    /// </summary>
    private readonly Harness _harness = new();

    [Fact]
    public void Currency_is_the_configured_one_and_the_additional_ones_are_accepted()
    {
        Assert.Equal("566", _harness.Gateway.CurrencyCode);
        // "566" is the configured code, "936" is accepted as an additional code, and "978" is
        // rejected.
        Assert.True(_harness.Gateway.AcceptsCurrency("936"));
        Assert.False(_harness.Gateway.AcceptsCurrency("978"));
    }

    [Fact]
    public async Task Checkout_gives_a_stamped_reference_and_the_hosted_page()
    {
        var session = await _harness.Gateway.CreatePaymentAsync(_harness.Payment(), default);

        // The order id joins the invoice id with a timestamp, so the same invoice can be checked
        // out again under a new reference.
        Assert.Equal("hp-INV-1-20261215100000", session.GatewayOrderId);
        Assert.StartsWith("https://checkout.flutterwave.com/v3/hosted/pay/", session.RedirectUrl);
    }

    [Fact]
    public async Task Payment_status_is_paid_failed_pending_or_expired()
    {
        var paid = await _harness.CheckoutAsync(150000);
        var id = _harness.StandIn.Pay(paid);
        var declined = await _harness.CheckoutAsync();
        _harness.StandIn.Decline(declined);
        var unpaid = await _harness.CheckoutAsync();

        Assert.Equal(new GatewayPaymentStatus(GatewayPaymentState.Paid, 150000, "566", id.ToString()),
            await _harness.StatusAsync(paid));
        Assert.Equal(GatewayPaymentState.Failed, (await _harness.StatusAsync(declined)).State);
        // The expiry boundary is exact: 19:59 after checkout still reads Pending, and one more
        // second reads Expired.
        _harness.Clock.Advance(TimeSpan.FromMinutes(20) - TimeSpan.FromSeconds(1));
        Assert.Equal(GatewayPaymentState.Pending, (await _harness.StatusAsync(unpaid)).State);
        _harness.Clock.Advance(TimeSpan.FromSeconds(1));
        Assert.Equal(GatewayPaymentState.Expired, (await _harness.StatusAsync(unpaid)).State);
    }

    [Fact]
    public async Task Refund_is_issued_once_for_its_refund_id()
    {
        var reference = await _harness.PaidAsync();

        var first = await _harness.Gateway.RefundAsync(Harness.Refund(reference, 4000), default);

        Assert.Equal("1", first);
        // Repeating the same refund request returns the first id instead of issuing a second
        // refund, while a different refund of 6000 gets "2".
        Assert.Equal(first, await _harness.Gateway.RefundAsync(Harness.Refund(reference, 4000), default));
        Assert.Equal("2", await _harness.Gateway.RefundAsync(reference, 6000, default));
    }

    [Fact]
    public async Task Start_refund_gives_the_refund_pending_under_its_id()
    {
        var reference = await _harness.PaidAsync();

        var result = await _harness.Gateway.StartRefundAsync(Harness.Refund(reference, 2500), default);

        Assert.Equal(PaymentRefundResult.Pending("1", null), result);
    }

    [Fact]
    public async Task Refund_state_follows_flutterwave_settling_the_refund()
    {
        var reference = await _harness.PaidAsync();
        var refundId = await _harness.Gateway.RefundAsync(reference, 1000, default);

        Task<PaymentRefundResult> State() =>
            _harness.Gateway.GetRefundStateAsync(Harness.Refund(reference, 0, null), refundId, default);

        Assert.Equal(PaymentRefundState.Pending, (await State()).State);
        // A settle status of "completed-offline" still maps to Completed.
        _harness.StandIn.SettleRefund(long.Parse(refundId), "completed-offline");
        Assert.Equal(PaymentRefundResult.Completed(refundId), await State());
    }

    [Fact]
    public async Task Webhook_names_the_paid_payment_for_the_panel_to_read_again()
    {
        var reference = await _harness.PaidAsync();

        // The amount of 1 in the body is not trusted: the reply only names the reference, and the
        // status read afterwards comes from the gateway.
        var reply = await _harness.WebhookAsync(Harness.Hash,
            $$$"""{"event":"charge.completed","data":{"tx_ref":"{{{reference}}}","amount":1}}""");

        Assert.Equal(new PluginReply(200, reference), reply);
        Assert.Equal(GatewayPaymentState.Paid, (await _harness.StatusAsync(reply.GatewayOrderId!)).State);
    }
}
