namespace Assets.Core.Views.Base.Common.Misc.PropertyAttributes
{
    /// <summary>
    /// The step of a component's lifecycle at which it acts, stored in an int field: 1 in Awake,
    /// 2 in OnEnable, 4 in Start, 8 late in Start.
    /// </summary>
    public enum LifecycleSteps
    {
        Awake = 1,
        Enabled = 2,
        BeforeFirstFrame = 4,
        StartLate = 8
    }
}
