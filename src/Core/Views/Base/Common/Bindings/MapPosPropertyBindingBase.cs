/*
 * Bind looks up the map position property at Path and subscribes to it; Unbind hands that field by
 * ref to Unsubscribe, and subclasses read Position in between.
 */
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Bindings.Core;

namespace Assets.Core.Views.Base.Common.Bindings
{
    /// <summary>
    /// Follows a map position property; subclasses place the object in OnChange.
    /// </summary>
    public abstract class MapPosPropertyBindingBase : Binding
    {
        public int CellSize = 1;

        /// <summary>
        /// Stays null until Bind runs.
        /// </summary>
        protected Property<MapPosStruct> Position;

        protected override void Bind()
        {
            Position = FindProperty<MapPosStruct>(Path);
            Subscribe(Position);
        }

        protected override void Unbind()
        {
            Unsubscribe(ref Position);
        }
    }
}
