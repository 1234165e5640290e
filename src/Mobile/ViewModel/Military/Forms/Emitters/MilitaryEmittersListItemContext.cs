/*
 * Opens the military emitter info form for this item's location, but only when ShowHiddenInfo is
 * set; otherwise the click does nothing.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Locations.Towers;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.Emitters;

namespace Assets.Mobile.ViewModel.Military.Forms.Emitters
{
	public class MilitaryEmittersListItemContext : EmittersListItemContext
	{
		public override void OnClick()
		{
			if (ShowHiddenInfo)
			{
				AppViewModel.Forms.Open(FormType.EmitterInfoForm, new MilitaryEmitterInfoContext.State { LocationRef = LocationRef });
			}
		}
	}
}
