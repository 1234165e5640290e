/*
 * Runs a popup that offers to activate one owned gem into a slot. Set finds the gem named by the
 * state's GemId and the gem lab, then caches the gem id and whether activation is allowed. It also
 * fills the texts, the state id and the nested gem info. Click either issues the activation
 * command or opens the gems form's info tab, and closes the popup either way.
 */
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Gems.Commands;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.States;
using Assets.Mobile.ViewModel.Base.Forms.Gems;
using Assets.Mobile.ViewModel.Base.Helpers.Gems;
using Assets.Mobile.ViewModel.Base.Popups.ActivategemPopup;

namespace Assets.Mobile.ViewModel.Base.Popups{
	public class ActivateGemPopupContext : PopupContext<ActivateGemPopupContext.State>{
		/// <summary>
		/// Popup input: which owned gem to show and which slot it would go into.
		/// </summary>
		public class State
		{
			public long GemId;
			public int SlotId;
		}

		public readonly StringProperty InfoText = new StringProperty();
		public readonly StringProperty ButtonText = new StringProperty();
		/// <summary>
		/// Set writes 0 here when activation is allowed and 1 when it is not.
		/// </summary>
		public readonly IntProperty GemActivationStateId = new IntProperty();
		public readonly GemInfoContext GemInfo = new GemInfoContext();

		/// <summary>
		/// Read by Click. It keeps its previous value when Set returns early, which is false on a
		/// fresh context, so Click then opens the gems form.
		/// </summary>
		private bool _activationAllowed;
		private long _gemId;

	    public ActivateGemPopupContext()
        {
        }

		/// <summary>
		/// The state's gem, and whether the gem lab's level lets it be activated.
		/// </summary>
		protected override void Set()
		{
			using (var user = AppModel.ReadUser())
			{
				// Gems are matched by scene object id. With no match, or no lab, Set ends before
				// any field or property is written.
				var gem = user.Gem.Gems.FirstOrDefault(IsRequestedGem);
				var gemLab = user.Sector.GetBuildingByType(BuildingTypeId.BuildingIdGemsLab, 0);
				if (gem == null || gemLab == null)
					return;
				_gemId = gem.Id;
				_activationAllowed = GemsHelper.GetGemActivationState(gemLab.Level, gem.Level);
				GemInfo.Set(gem.Type, gem.Level, _activationAllowed);
				GemActivationStateId.Set(_activationAllowed ? 0 : 1);
				InfoText.Set(GemsHelper.GetActivationInfoText(_activationAllowed, GemsHelper.GetRequiredGemLabLevel(gemLab.Level, gem.Level)));
				ButtonText.Set(GemsHelper.GetButtonText(_activationAllowed));
			}
		}

        public void Click()
		{
			if(_activationAllowed)
			{
				// Uses the gem id cached by Set, but reads the slot id from the current state when
				// clicked.
				new ActivateGemCmd(_gemId, CurrentState.SlotId).Execute();
			}
			else
			{
				AppViewModel.Forms.Open(FormType.GemsForm, new GemsFormContext.State { TabToOpen = GemsFormContext.Tab.Info });
			}
			ClosePopup();
		}
	    private bool IsRequestedGem(SceneObject so)
	    {
	        return so.Id == CurrentState.GemId;
	    }
	}
}
