/*
 * View model for one level border list entry: Set copies the level number and the checked flag
 * from a State object into bindable properties.
 */
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.AllianceCity
{
    public class AllianceCityLevelBorderListItemContext : SimpleContext, ISettableContext<AllianceCityLevelBorderListItemContext.State>
    {
        public readonly IntProperty Level = new IntProperty();
        public readonly BoolProperty IsChecked = new BoolProperty();


        public void Set(State state)
        {
            Level.Set(state.Level);
            IsChecked.Set(state.IsChecked);
        }

        /// <summary>
        /// Plain data carrier; Set reads its two fields and keeps no reference to the object.
        /// </summary>
        public class State
        {
            public int Level;
            public bool IsChecked;
        }
    }
}
