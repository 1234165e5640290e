/*
 * Holds the one unit shown in the global map's moving-unit info panel. Show stores the unit
 * context and hooks Hide to that unit's id-change and disable events. For the player's own unit it
 * also mirrors LeftTime into MovingTime. Hide removes those hooks and clears the stored unit, and
 * the two navigation actions hide the panel before passing the call on to the unit.
 */
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;

namespace Assets.Mobile.ViewModel.Military.Controls.MainScene.Map
{
	public class MovingUnitInfoContext : SimpleContext
	{
		public readonly VariableContext<BaseGlobalMapUnitContext> UnitData = new VariableContext<BaseGlobalMapUnitContext>();
		public readonly BoolProperty ShowUnitInfo = new BoolProperty();
		public readonly UserNoteContext User = new UserNoteContext();
		public readonly StringProperty MovingTo = new StringProperty();
		public readonly BoolProperty IsMe = new BoolProperty();
		public readonly StringProperty MovingTime = new StringProperty();

		public void Show(BaseGlobalMapUnitContext context)
		{
			if (context == null) return;

			// The previous unit is hidden first so its event hooks are removed before the new unit
			// replaces it. Otherwise the old unit's events would still fire Hide.
			if (UnitData.Value != null) Hide();
			UnitData.SetValue(context);
			context.UnitIdChanged += Hide;
			context.OnContextDisabled += Hide;

			ShowUnitInfo.Set(true);
			User.Set(context.OwnerUserId);
			IsMe.Set(context.OwnerUserId == AppModel.UserId);

			// Only the player's own units get a live timer. Hide does not clear MovingTime,
			// MovingTo or IsMe, so they keep their last values.
			if (IsMe)
			{
				MovingTime.Set(context.LeftTime);
				context.LeftTime.OnChange += SetTime;
			}

			// Without a static state, MovingTo keeps whatever text the previous unit set.
			if (context.CurrentStaticState.Value != null)
			{
				var state = context.CurrentStaticState.Value.ToMapPos;
				var title = Localizer.Instance.Localize("mainNavigation-globalMap-unitInfo-target");
				var xyPos = Localizer.Instance.Localize("forms-anotherUser-mapPos", state.X, state.Y);
				MovingTo.Set($"{title} {xyPos}");
			}
		}

		private void SetTime()
		{
			if (UnitData.Value != null)
			{
				MovingTime.Set(UnitData.Value.LeftTime);
			}
		}

		public void Hide()
		{
			if (UnitData.Value != null)
			{
				UnitData.Value.UnitIdChanged -= Hide;
				UnitData.Value.OnContextDisabled -= Hide;
			}
			// IsMe still holds the value set in Show, so this removes the LeftTime handler only
			// when Show added it.
			if (IsMe && UnitData.Value != null)
			{
				UnitData.Value.LeftTime.OnChange -= SetTime;
			}

			UnitData.Reset(false);
			ShowUnitInfo.Set(false);
			User.Set((UserNote)null);
		}

		/// <summary>
		/// Overridden with an empty body, so disabling this context does nothing to its child
		/// contexts here.
		/// </summary>
		protected override void DisableChildren()
		{
		}

		public void OnShowTarget()
		{
			// Read before Hide, because Hide resets UnitData.
			var data = UnitData.Value;
			Hide();
			data.OnShowTarget();
		}

		public void OnShowEnemy()
		{
			var data = UnitData.Value;
			Hide();
			data.OnShowEnemy();
		}
	}
}
