using System.ComponentModel;

namespace Telridor.VelteVio.Domain.Common.Enums;

/// <summary>
/// FreeTrial comes first, so a form with nothing selected means a free trial.
/// </summary>
public enum SubscriptionType
{
    [Description("Free trial")] FreeTrial,
    [Description("Trial")] Trial,
    [Description("Monthly")] Monthly,
    [Description("Semi-annual")] Semi_Annual,
    [Description("Annual")] Annual,
    [Description("Lifetime")] Lifetime,
    [Description("Unlimited")] Unlimited,
    [Description("Kube agent")] Kube_Agent
}
