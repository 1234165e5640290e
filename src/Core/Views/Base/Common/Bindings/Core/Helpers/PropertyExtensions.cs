using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Core.Views.Base.Common.Bindings.Core.Helpers
{
    public static class PropertyExtensions
    {
        /// <summary>
        /// Extension form of PropertiesHelper.TryGetProperty.
        /// </summary>
        public static bool TryGetProperty<T>(this Property property, out Property<T> result)
        {
            // Only forwards the call; the return value and the out value are those of
            // PropertiesHelper.TryGetProperty.
            return PropertiesHelper.TryGetProperty(property, out result);
        }
    }
}
