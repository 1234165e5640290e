/*
 * Holds one row of a gem's bonus list. Set copies the state's text and value into bindable strings
 * and exposes the bonus type as an integer id. It also gets the troop-type text from GemsHelper,
 * using that type and the whole bonus.
 */
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers.Gems;

namespace Assets.Mobile.ViewModel.Base.Popups.ActivategemPopup{
	public class GemBonusItemContext : SimpleContext, ISettableContext<GemBonusItemContext.State>{
		public class State
		{
			public GemsHelper.GemBonusType BonusType;
			public string Value;
			public string Text;
            public GemBonus Bonuses;
		}

		public readonly StringProperty BonusValue = new StringProperty();
		public readonly StringProperty BonusName = new StringProperty();
        public readonly IntProperty BonusTypeId = new IntProperty();
        public readonly StringProperty TroopsTypeName = new StringProperty();

		public GemBonusItemContext() { }

		public void Set(State state)
		{
		    BonusName.Set(state.Text);
			BonusValue.Set(state.Value);
		    BonusTypeId.Set((int)state.BonusType);
		    TroopsTypeName.Set(GemsHelper.GetBonusTroopsTypeInfluence(state.BonusType, state.Bonuses));
		}
	}
}
