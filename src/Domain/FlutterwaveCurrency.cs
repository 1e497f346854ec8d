/*
 * Two-string currency that the refund ledger uses to turn listed amounts into minor units.
 */
using Renrelia.Hostpanel.Plugins.Flutterwave.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Flutterwave.Domain;

internal sealed record FlutterwaveCurrency(string Alpha, string Numeric);
