/*
 * When to perform: None (0), OnAwake, OnEnable, OnStart or ByDemand.
 */
using JetBrains.Annotations;

namespace Assets.Core.Views.UnityUI.Extensions.UI
{
    public enum PerformType
    {
        None,
        OnAwake,
        OnEnable,
        OnStart,
        ByDemand
    }
}
