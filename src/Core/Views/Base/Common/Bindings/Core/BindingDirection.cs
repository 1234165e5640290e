using JetBrains.Annotations;

namespace Assets.Core.Views.Base.Common.Bindings.Core
{
    /// <summary>
    /// TwoWay is 0 and so the default: a binding with no direction chosen syncs view and model in
    /// both directions.
    /// </summary>
    public enum BindingDirection
    {
        /// <summary>
        /// The direction of data flow in the bindings will be between the view and model.
        /// A change in either one will reflect in the other.
        /// </summary>
        [UsedImplicitly]
        TwoWay,

        /// <summary>
        /// The direction of data flow in the bindings will be in the direction from the model to
        /// the view only.
        /// </summary>
        [UsedImplicitly]
        ModelToViewOnly,

        /// <summary>
        /// The direction of data flow in the bindings will be in the direction from the view to
        /// the model only.
        /// </summary>
        [UsedImplicitly]
        ViewToModelOnly,
    }
}
