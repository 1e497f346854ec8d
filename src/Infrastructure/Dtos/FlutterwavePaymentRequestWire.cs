using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.Flutterwave.Infrastructure.Dtos;

// The body of POST /v3/payments. Payment options and customizations are left out when null, so
// Flutterwave applies its own defaults instead of reading an empty value.
internal sealed record FlutterwavePaymentRequestWire(
    [property: JsonPropertyName("tx_ref")] string Reference,
    [property: JsonPropertyName("amount")] decimal Amount,
    [property: JsonPropertyName("currency")] string Currency,
    [property: JsonPropertyName("redirect_url")] string RedirectUrl,
    [property: JsonPropertyName("customer")] FlutterwaveCustomerWire Customer,
    [property: JsonPropertyName("configurations")] FlutterwaveConfigurationsWire Configurations,
    [property: JsonPropertyName("payment_options"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    string? PaymentOptions,
    [property: JsonPropertyName("customizations"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    FlutterwaveCustomizationsWire? Customizations,
    [property: JsonPropertyName("meta")] FlutterwavePaymentMetaWire Meta);

internal sealed record FlutterwaveCustomerWire(
    [property: JsonPropertyName("email")] string? Email,
    [property: JsonPropertyName("name")] string? Name,
    [property: JsonPropertyName("phonenumber")] string? PhoneNumber);

/// <summary>What the hosted page shows the payer.</summary>
internal sealed record FlutterwaveCustomizationsWire(
    [property: JsonPropertyName("title")] string? Title,
    [property: JsonPropertyName("logo")] string? Logo,
    [property: JsonPropertyName("description")] string? Description);

internal sealed record FlutterwavePaymentMetaWire(
    [property: JsonPropertyName("order_number")] string OrderNumber);
