using System;

namespace Assets.Core.Dependencies.Social.Viber.Data
{
    /// <summary>
    /// The permission scope asked for at Viber login; the plugin receives it as an int.
    /// </summary>
    [Flags]
    public enum ViberPermissions
    {
        All = ~0,
    }
}
