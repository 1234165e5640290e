/*
 * Fills an effect row after the base setup: Power shows the effect value times its stack count
 * (value 5, count 3 formats 15), and Count keeps the count.
 */
using Assets.Core.Model.Gameplay;
using Assets.Mobile.ViewModel.Base.Forms;

namespace Assets.Mobile.ViewModel.Base.Popups.AllianceEffectsPopup
{
	public class EffectItemSimpleContext : Forms.AllianceEffectsForm.EffectItemBaseContext
	{
		public override void Set(UserReadGuard user, State state)
		{
			base.Set(user, state);
			Power.Set(GetStringValue(state.EffectType.Value * state.Count, state.EffectType.BonusType));
			Count = state.Count;
		}
	}
}
