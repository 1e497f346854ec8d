using System.Text.Json;
using Renrelia.Hostpanel.Plugins.Flutterwave.Domain;
using Renrelia.Hostpanel.Plugins.Flutterwave.Infrastructure.Dtos;
using Hostpanel.Sdk.Plugins.Payment;

namespace Renrelia.Hostpanel.Plugins.Flutterwave.Infrastructure;

/// <summary>
/// Builds the JSON bodies this plugin sends. Amounts are formatted from an exact integer, never
/// from a floating value, so the body carries the value the customer is charged.
/// </summary>
internal static class FlutterwaveRequests
{
    /// <summary>The most characters Flutterwave keeps of a payment description.</summary>
    public const int MaxDescriptionLength = 100;

    /// <summary>The most characters Flutterwave keeps of the title shown in the hosted payment window.</summary>
    public const int MaxTitleLength = 100;

    /// <summary>Builds the body of <c>POST /v3/payments</c>.</summary>
    public static string CreatePayment(
        PaymentInstruction instruction,
        string reference,
        FlutterwaveCurrency currency,
        string? customerEmail,
        FlutterwaveCheckoutSettings checkout)
    {
        // A whitespace-only description is dropped. Trimming happens before the cut, so the 100
        // characters are all content.
        var description = string.IsNullOrWhiteSpace(instruction.Description)
            ? null
            : Truncate(instruction.Description.Trim(), MaxDescriptionLength);

        // The title is cut but not trimmed, so an empty title is still sent.
        var title = checkout.Title is null ? null : Truncate(checkout.Title, MaxTitleLength);
        // The whole customizations object is left out when title, logo and description are all
        // absent.
        var customizations = title is null && checkout.LogoUrl is null && description is null
            ? null
            : new FlutterwaveCustomizationsWire(title, checkout.LogoUrl, description);

        var wire = new FlutterwavePaymentRequestWire(
            reference,
            FlutterwaveAmounts.ToDecimal(instruction.AmountMinor, currency),
            currency.Alpha,
            instruction.ReturnUrl,
            new FlutterwaveCustomerWire(
                customerEmail,
                TrimmedOrNull(instruction.PayerName),
                TrimmedOrNull(instruction.PayerPhone)),
            new FlutterwaveConfigurationsWire(FlutterwaveSessions.LifetimeMinutes),
            checkout.PaymentOptions,
            customizations,
            new FlutterwavePaymentMetaWire(instruction.OrderNumber));

        return JsonSerializer.Serialize(wire);
    }

    /// <summary>Builds the body of <c>POST /v3/transactions/{id}/refund</c>.</summary>
    public static string Refund(FlutterwaveCurrency currency, long amountMinor, string? comment) =>
        JsonSerializer.Serialize(new FlutterwaveRefundRequestWire(
            FlutterwaveAmounts.ToDecimal(amountMinor, currency),
            comment));

    private static string? TrimmedOrNull(string? value)
    {
        var trimmed = value?.Trim();
        // A value that is empty after trimming is sent as null, not as an empty string.
        return string.IsNullOrEmpty(trimmed) ? null : trimmed;
    }

    /// <summary>
    /// Cuts a value down without splitting a surrogate pair. An emoji can be two <c>char</c>s standing
    /// together; a cut falling between them would leave a lone high surrogate, which is not valid Unicode,
    /// so the cut is moved one character back in that case.
    /// </summary>
    private static string Truncate(string value, int maxLength)
    {
        if (value.Length <= maxLength)
        {
            return value;
        }

        // The cut never exceeds maxLength. With maxLength 100 and value[99] a high surrogate, 99
        // characters are kept, so the pair is dropped whole.
        var length = char.IsHighSurrogate(value[maxLength - 1]) ? maxLength - 1 : maxLength;
        return value[..length];
    }
}
