/*
 * Plain moving unit on the global map. It labels the action "return", with index 1, while the unit
 * heads back, and otherwise uses GetActionType with the unit type as index. Its menu opens and
 * closes the global map's single unit info panel.
 */
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;

namespace Assets.Mobile.ViewModel.Military.Controls.MainScene.Map
{
	public class MilitaryGlobalMapUnitContext : GlobalMapUnitContext
	{
		protected override void SetActionType(bool isAttack, UnitType unitType)
		{
			// With no dynamic state the unit is treated as moving forward.
			if (CurrentDynamicState.Value != null &&
				!CurrentDynamicState.Value.IsForwardDirection)
			{
				ActionType.SetLocalizedValue("controls-unit-orderType-return");
				ActionTypeIndex.Set(1);
				return;
			}

			var actionType = GetActionType(isAttack, unitType);
			ActionType.SetLocalizedValue(actionType);
			// The index is the numeric value of the static state's unit type.
			ActionTypeIndex.Set((int)CurrentStaticState.Value.UnitType);
		}

		public override void OpenMenu()
		{
			AppViewModel<Base.Managers.MainSceneManager>.Impl.Context.GlobalMap.ShowUnitInfo(this);
		}

		public override void CloseMenu()
		{
			AppViewModel<Base.Managers.MainSceneManager>.Impl.Context.GlobalMap.HideOtherInfo();
		}
	}
}
