using JetBrains.Annotations;

namespace Assets.Core.Views.Base.Common.Bindings.Core
{
    /// <summary>
    /// TakeFromModel is 0, the default, so the model's value wins at first sync.
    /// </summary>
    public enum BindingInitialValue
    {
        /// <summary>
        /// The value of the model will be taken to be the initial value of the binding.
        /// </summary>
        [UsedImplicitly]
        TakeFromModel,

        /// <summary>
        /// The value of the view will be taken to be the initial value of the binding.
        /// </summary>
        [UsedImplicitly]
        TakeFromView,
    }
}
