/*
 * Builds the bonus summary for one gem type at one level. Set resolves the type from static data,
 * takes that level's bonus, and fills the per-group list, icon, colour, average, name and level.
 * OnClick opens a detailed bonuses popup for the type and level cached by Set.
 */
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.States;
using Assets.Mobile.ViewModel.Base.Helpers.Gems;

namespace Assets.Mobile.ViewModel.Base.Popups.ActivategemPopup{
	public class GemBonusContext : SimpleContext{
		private SceneObjectType _gemType;
		private int _gemLevel;

		public readonly IntProperty TroopsKindIconIndex = new IntProperty();

		public readonly StringProperty GemName = new StringProperty();

		public readonly IntProperty ControlColor = new IntProperty();

		public readonly IntProperty GemLevel = new IntProperty();

		public readonly StringProperty AvgBonus = new StringProperty();

		public readonly ContextList<GemBonusItemContext> BonusValues = new ContextList<GemBonusItemContext>();

		public GemBonusContext() { }

		public void Set(int gemTypeId, int gemLevel, bool showText = false)
		{
			_gemType = StaticData.GetObjectType(gemTypeId);
			_gemLevel = gemLevel;
			
			// LevelInfos starts at index zero and levels start at one, so level 3 reads
			// LevelInfos[2].
			var gemBonus = _gemType.GemInfo.LevelInfos[gemLevel - 1].Bonus;
			var affectedTypes = GemsHelper.GetAffectedTroopGroupsList(_gemType.GemInfo.AffectedTypes);

			// The cached type and level are already updated here, but a null group list leaves
			// every property unchanged.
			if(affectedTypes == null) { return; }

			BonusValues.Set(GemsHelper.GetGroupBonusesList(gemBonus, showText));

			// Only the first affected group picks the icon, and an empty list gives 0.
			var troopsType = affectedTypes.Count > 0 ? affectedTypes[0] : 0;
			TroopsKindIconIndex.Set(troopsType);
			// 0 when the bonus raises attack, and 1 otherwise, including a zero attack bonus.
			ControlColor.Set(gemBonus.AttackBonus > 0 ? 0 : 1);
			AvgBonus.Set(GemsHelper.GetAverageBonus(gemBonus));	
			GemName.Set(_gemType.Name);
			GemLevel.Set(_gemLevel);
		}

		protected void OnClick() {
			AppViewModel.Alerts.Open(PopupType.GemBonusesPopup,
				new GemBonusesPopupContext.State {
					GemType = _gemType,
					GemLevel = _gemLevel
				});
		}
	}
}
