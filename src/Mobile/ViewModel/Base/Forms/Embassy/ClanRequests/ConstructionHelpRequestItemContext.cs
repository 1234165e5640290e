/*
 * Shows one building help request: whether the alliance city upgrade button applies, how many help
 * responses it has against the alliance maximum, and the building's name and level. Its action
 * sends a single help response to the requester.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Help.Commands;
using Assets.Core.Model.Gameplay.Alliances.Help.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.AllianceCity;

namespace Assets.Mobile.ViewModel.Base.Forms.Embassy.ClanRequests
{
	public class ConstructionHelpRequestItemContext : AllianceHelpRequestItemBaseContext
	{
		public readonly IntProperty BuildingLevel = new IntProperty();
		public readonly IntProperty ResponsesAmount = new IntProperty();
		public readonly IntProperty MaxResponsesAmount = new IntProperty();
		public readonly DoubleProperty SatisfiedResponsesPercentage = new DoubleProperty();
		public readonly BoolProperty IsCityUpgradeAvailable = new BoolProperty();
		public readonly StringProperty BuildingName = new StringProperty();

		private bool _isHelpInProgress;

		public override void Set(UserReadGuard user, State state)
		{
			base.Set(user, state);

			// True only for the player's own request when the alliance has a city whose level
			// equals its highest level.
			IsCityUpgradeAvailable.Set(ValidateCityUpgradeAvailability(user) && state.IsOwnRequest);

			// Other request types, or requests missing building or type data, keep only the fields
			// set by the base class.
			if (state.BuildingInfo == null || state.Type == null || state.TypeId != AllianceHelpRequestTypeId.Buildings)
				return;

			var maxResponsesCount = user.Alliance.Help.GetMaxResponsesCount();
			ResponsesAmount.Set(state.ResponsesCount);
			MaxResponsesAmount.Set(maxResponsesCount);
			// A fraction, not a percent: 3 responses out of a maximum of 5 gives 0.6.
			SatisfiedResponsesPercentage.Set((double) state.ResponsesCount/maxResponsesCount);

			var objType = StaticData.GetObjectType(state.BuildingInfo.BuildingTypeId);
			// If the building type is unknown, the name and level keep their previous values.
			if (objType == null)
				return;

			BuildingName.Set(objType.Name);
			BuildingLevel.Set(state.BuildingInfo.BuildingLevel);
		}

		private static bool ValidateCityUpgradeAvailability(UserReadGuard user)
		{
			if(user.Alliance.City == null || !user.Alliance.City.HasAllianceCity)
				return false;

			return user.Alliance.City.Level == user.Alliance.City.HighestLevel;
		}

		protected override void DoAction()
		{
			// Ignores taps while a response command is running; the flag is cleared when that
			// command finishes, whatever the outcome.
			if (_isHelpInProgress)
				return;
			var cmd = new RespondAllianceHelpCmd(UserId, RequestId);
			cmd.IfStarting(c => _isHelpInProgress = true)
				.IfFinished(c => _isHelpInProgress = false)
				.Execute();
		}

		public void ClickUpgradeAlliaceCity()
		{
			AppViewModel.Forms.Open(
				FormType.AllianceCityInfoForm,
				new AllianceCityInfoContext.State {TabToOpen = AllianceCityInfoContext.Tab.Info});
		}
	}
}
