using System;

namespace Assets.Core.Model.Utils.Attributes
{
    /// <summary>
    /// Marks an enum each of whose values carries a [LocKey].
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum)]
    public class MustBeLocalizedAttribute : Attribute
    {
    }
}
