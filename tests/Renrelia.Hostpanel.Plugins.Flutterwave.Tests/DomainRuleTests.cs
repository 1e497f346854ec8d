/*
 * These tests pin down, through examples, the pure rules the gateway builds on: the refund ledger,
 * payment references, checkout links, minor-unit amounts and the reading of a verified
 * transaction. No HTTP is involved. Naira has two minor digits, as the 150000 to 1500 case below
 * shows. Harness.Start is the UTC second that the references in these tests carry.
 */
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Payment;
using Renrelia.Hostpanel.Plugins.Flutterwave.Application;
using Renrelia.Hostpanel.Plugins.Flutterwave.Domain;
using Renrelia.Hostpanel.Plugins.Flutterwave.Domain.Enums;
using static Renrelia.Hostpanel.Plugins.Flutterwave.Domain.Enums.FlutterwaveRefundStatus;

namespace Renrelia.Hostpanel.Plugins.Flutterwave.Tests;

/// <summary>The rules the jobs rest on: the refund ledger, references, links, amounts and status readings.</summary>
public sealed class DomainRuleTests
{
    private const string Reference = "hp-INV-1-20261215100000";
    private static readonly FlutterwaveCurrency Naira = new("NGN", "566");

    [Fact]
    public void Ledger_answers_the_stamped_refund_else_the_latest_once_the_order_is_wholly_refunded()
    {
        // Transaction 5 has refunds 1 and 2 standing and refund 4 failed. Refund 3 belongs to
        // transaction 6.
        FlutterwaveRefund[] listed =
        [
            new(2, 5, Completed, 20.00M, "Hostpanel refund r2"),
            new(1, 5, Processing, 10.00M, "Hostpanel refund r1"),
            new(3, 6, Unknown, null, null),
            new(4, 5, Failed, null, null),
        ];

        // The comment "Hostpanel refund r1" ties refund id r1 to listed refund 1. The expected
        // 3000 is the 20.00 and 10.00 standing on transaction 5, in minor units, leaving out the
        // failed refund and transaction 6.
        Assert.Equal(new FlutterwaveRefundHistory("1", Processing, 3000),
            FlutterwaveRefundLedger.Read(listed, 5, Naira, "r1", 0, 500));
        // No listed comment matches r9. Here 2000 already refunded plus 1000 asked is 3000, equal
        // to the 3000 standing, so the latest refund, 2, is given.
        Assert.Equal("2", FlutterwaveRefundLedger.Read(listed, 5, Naira, "r9", 2000, 1000).EarlierRefundId);
        // Here 2001 + 1000 = 3001 does not match the 3000 standing, so no earlier refund is named.
        Assert.Null(FlutterwaveRefundLedger.Read(listed, 5, Naira, "r9", 2001, 1000).EarlierRefundId);
        // With no refund id, no earlier refund is named, even though 0 + 3000 matches the 3000
        // standing.
        Assert.Null(FlutterwaveRefundLedger.Read(listed, 5, Naira, null, 0, 3000).EarlierRefundId);
    }

    [Fact]
    public void Ledger_stops_on_a_listed_refund_it_cannot_read()
    {
        // These cases are, in order: no transaction id, an Unknown status on transaction 5, no
        // refund id, and an amount finer than Naira's two minor digits. The first test lists an
        // Unknown refund of transaction 6 and a failed refund with no amount without a throw.
        FlutterwaveRefund[] unreadable =
        [
            new(1, null, Completed, 1M, null),
            new(1, 5, Unknown, 1M, null),
            new(null, 5, Completed, 1M, null),
            new(1, 5, Completed, 0.001M, null),
        ];

        foreach (var refund in unreadable)
        {
            Assert.Throws<InvalidOperationException>(() => FlutterwaveRefundLedger.Read([refund], 5, Naira, "r1", 0, 1));
        }
    }

    [Fact]
    public void References_carry_the_order_and_the_utc_second_and_read_back_only_in_that_form()
    {
        // 11:00:00.999 at +01:00 is 10:00:00 UTC, and the milliseconds are dropped.
        var reference = FlutterwaveReferences.ForPayment(
            "INV_7-a", new DateTimeOffset(2026, 12, 15, 11, 0, 0, 999, TimeSpan.FromHours(1)));

        Assert.Equal("hp-INV_7-a-20261215100000", reference);
        Assert.Equal(Harness.Start, FlutterwaveReferences.StartedAt(reference));
        Assert.True(FlutterwaveReferences.IsIssued(reference));
        Assert.Throws<ArgumentException>(() => FlutterwaveReferences.ForPayment("INV 7", Harness.Start));
        Assert.Throws<ArgumentException>(() => FlutterwaveReferences.ForPayment(new string('a', 61), Harness.Start));
        // These are refused: another prefix, an empty order, a thirteen-digit stamp and month 13.
        foreach (var refused in new[] { "xx-INV-7-20261215100000", "hp--20261215100000", "hp-INV-7-2026121510000", "hp-INV-7-20261315100000" })
        {
            Assert.Null(FlutterwaveReferences.StartedAt(refused));
        }

        Assert.False(FlutterwaveReferences.IsIssued("hp-INV.7-20261215100000"));
    }

    /// <summary>
    /// Accepted links are https links on flutterwave.com or one of its subdomains, matched in any
    /// case. A host that only begins with that name, a user part or a port other than the default
    /// is refused.
    /// </summary>
    [Theory]
    [InlineData("https://checkout.flutterwave.com/v3/hosted/pay/ab", true)]
    [InlineData("https://FLUTTERWAVE.com/pay", true)]
    [InlineData("https://flutterwave.com.attacker.example/pay", false)]
    [InlineData("https://notflutterwave.com/pay", false)]
    [InlineData("http://checkout.flutterwave.com/pay", false)]
    [InlineData("https://user@checkout.flutterwave.com/pay", false)]
    [InlineData("https://checkout.flutterwave.com:8443/pay", false)]
    public void Only_a_flutterwave_com_https_page_is_a_checkout_link(string url, bool accepted) =>
        Assert.Equal(accepted, FlutterwaveCheckoutUrls.Canonical(url) is not null);

    [Fact]
    public void Amounts_convert_by_the_currency_minor_digits_and_refuse_what_does_not_fit()
    {
        var shilling = new FlutterwaveCurrency("UGX", "800");

        // UGX gives 5000 for 5000, so it has no minor digits.
        Assert.Equal(1500M, FlutterwaveAmounts.ToDecimal(150000, Naira));
        Assert.Equal(5000M, FlutterwaveAmounts.ToDecimal(5000, shilling));
        Assert.Throws<ArgumentOutOfRangeException>(() => FlutterwaveAmounts.ToDecimal(0, Naira));
        Assert.Equal(150050L, FlutterwaveAmounts.ToMinor(1500.5M, Naira));
        // 1500.5 has a fraction that UGX cannot hold, so there is no minor amount. Zero and
        // decimal.MaxValue give null as well.
        Assert.Null(FlutterwaveAmounts.ToMinor(1500.5M, shilling));
        Assert.Null(FlutterwaveAmounts.ToMinor(0M, Naira));
        Assert.Null(FlutterwaveAmounts.ToMinor(decimal.MaxValue, Naira));
    }

    [Fact]
    public void Status_reading_believes_only_an_answer_for_this_reference_currency_and_id()
    {
        var late = Harness.Start.AddHours(1);
        FlutterwaveTransaction Paid(long id = 7, string currency = "NGN") => new(id, Reference, FlutterwaveTransactionStatus.Successful, currency, 1M);

        // A successful transaction in GHS, when Naira was asked for, still reads as Pending, with
        // the second field of the reading true.
        Assert.Equal(new FlutterwaveStatusReading(new GatewayPaymentStatus(GatewayPaymentState.Pending), true),
            FlutterwaveTransactionStatusMapper.Map(Paid(currency: "GHS"), Reference, Naira, Harness.Start));
        // A failed transaction for another reference, read an hour after Harness.Start, reads as
        // Expired.
        Assert.Equal(GatewayPaymentState.Expired, FlutterwaveTransactionStatusMapper.Map(
            new(7, "hp-INV-2-20261215100000", FlutterwaveTransactionStatus.Failed, "NGN", 1M), Reference, Naira, late).Status.State);
        // With no transaction and a reference not in the issued form, the reading is Pending.
        Assert.Equal(GatewayPaymentState.Pending,
            FlutterwaveTransactionStatusMapper.Map(null, "INV-1", Naira, late).Status.State);
        // The id is given only when it matches the expected one. An id of 0 is never given, even
        // when no id is expected.
        Assert.Equal(7, FlutterwaveTransactionStatusMapper.TransactionIdOf(Paid(), Reference, Naira, 7));
        Assert.Null(FlutterwaveTransactionStatusMapper.TransactionIdOf(Paid(), Reference, Naira, 8));
        Assert.Null(FlutterwaveTransactionStatusMapper.TransactionIdOf(Paid(id: 0), Reference, Naira, null));
        // A paid amount finer than Naira's minor digits gives no paid reading.
        Assert.Null(FlutterwaveTransactionStatusMapper.Paid(Paid() with { Amount = 0.001M }, Reference, Naira));
    }
}
