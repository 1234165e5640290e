using System;

namespace Assets.Core.Infrastructure.Serialization.Attributes
{
    /// <summary>
    /// Marks an enum each of whose values carries a [LocKey].
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum)]
    public class MustBeLocalizedAttribute : Attribute
    {
    }
}
