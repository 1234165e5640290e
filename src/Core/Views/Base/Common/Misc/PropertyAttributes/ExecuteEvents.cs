namespace Assets.Core.Views.Base.Common.Misc.PropertyAttributes
{
    /// <summary>
    /// The input event on which a component acts, stored in an int field: 0 on click, 3 on press,
    /// 4 on release.
    /// </summary>
    public enum ExecuteEvents
    {
        Click = 0,
        Press = 3,
        Release = 4
    }
}
