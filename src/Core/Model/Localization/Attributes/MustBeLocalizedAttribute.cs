using System;

namespace Assets.Core.Model.Localization.Attributes
{
    /// <summary>
    /// Marks an enum whose every member carries a LocKey.
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum)]
    public class MustBeLocalizedAttribute : Attribute
    {
    }
}
