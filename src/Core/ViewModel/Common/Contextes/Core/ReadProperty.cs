/*
 * Read-only view of a typed property, which can be used directly wherever a T is expected.
 */
namespace Assets.Core.ViewModel.Common.Contextes.Core
{
    public abstract class ReadProperty<T> : Property
    {
        public abstract T Value { get; }

        /// <summary>
        /// Reads Value at conversion time. A null property throws here because Value is read on it.
        /// </summary>
        public static implicit operator T(ReadProperty<T> prop)
        {
            return prop.Value;
        }
    }
}
