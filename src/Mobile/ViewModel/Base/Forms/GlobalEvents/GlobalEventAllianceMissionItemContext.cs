/*
 * Shows one alliance mission as an entry in the global event selector, treating the entry's
 * EventId as the mission id. SetInfo fills the shared display fields from the mission when the
 * entry is set and again on refresh, which runs on mission change events. A click either opens the
 * mission form or, for a finished mission with nothing collected, sends a command to change the
 * user's mission state.
 */
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Commands;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms.AllianceMissionForm;
using Assets.Mobile.ViewModel.Base.Forms.Tournaments;
using Assets.Mobile.ViewModel.Base.Helpers;
using System;
namespace Assets.Mobile.ViewModel.Base.Forms.GlobalEvents
{
	public class GlobalEventAllianceMissionItemContext : GlobalEventSelectorItemContext
	{
		public override void Set(UserReadGuard user, GlobalEventSelectorItemContext.Params data)
		{
			base.Set(user, data);
			this.SetInfo(user, data.EventId);
		}

		protected override void Subscribe(UserReadGuard user)
		{
			base.Subscribe(user);
			this.Subscriber.Enable<AllianceMission>(user.Alliance.Missions.OnMissionChanged);
			this.Subscriber.Enable(user.Alliance.Missions.OnChanged);
		}

		protected override void Refresh(UserReadGuard user)
		{
			// The mission is looked up again by id on each refresh; if it is gone, the fields keep
			// their old values.
			this.SetInfo(user, base.EventId);
		}

		protected override long? GetEventId(GlobalEventSelectorItemContext.Params data)
		{
			return new long?(data.EventId);
		}

		protected override TimeSpan GetDurationTime(UserReadGuard user)
		{
			AllianceMission allianceMission = user.Alliance.Missions.GetAllianceMission(base.EventId);
			if (allianceMission == null)
			{
				return default(TimeSpan);
			}
			// The countdown only runs while the mission is InProgress; any other state, or a
			// missing mission, gives a zero span.
			return (allianceMission.MissionState != AllianceMissionState.InProgress) ? default(TimeSpan) : (allianceMission.DateTo - user.Normalization.Time);
		}

		protected override string GetDurationTitle(UserReadGuard users)
		{
			string duration = (string)this.Duration ?? string.Empty;
			// The deadline caption only appears when SetInfo produced a non-empty duration string.
			return (!string.IsNullOrEmpty(duration)) ? TournamentHelper.GetTimeDeadlineText(false) : string.Empty;
		}

		private void SetInfo(UserReadGuard user, long missionId)
		{
			AllianceMission allianceMission = user.Alliance.Missions.GetAllianceMission(missionId);
			if (allianceMission == null)
			{
				return;
			}
			this.IconUrl.Set(AllianceMissionsHelper.GetBannerPreviewName(allianceMission.StatsType));
			this.Name.Set(Localizer.Instance.Localize("forms-allianceMissionForm-formTitle"));
			this.CollectedPoints.Set((int)user.Alliance.Missions.GetAllProgress(allianceMission));
			// A reward counts as present once at least one step has been completed.
			this.RewardExistance.Set(allianceMission.LastCompletedStep > 0);
			this.Duration.Set(base.GetDurationTimeString(user));
			this.QuestStateText.Set(GlobalEventsHelper.GetAllianceMissionStateText(allianceMission.MissionState));
			this.StateId.Set((int)allianceMission.MissionState);
			// IsActive is false only for Completed missions, and ClickListItem relies on that.
			this.IsActive.Set(allianceMission.MissionState != AllianceMissionState.Completed);
		}

		protected override void ClickListItem()
		{
			// A completed mission with zero collected points has nothing to show, so the click
			// exits it instead of opening the form.
			if (!(bool)this.IsActive && (int)this.CollectedPoints == 0)
			{
				this.OnExitMission();
				return;
			}
			AppViewModel.Forms.Open(FormType.AllianceMissionForm, new AllianceMissionContext.State
			{
				MissionId = base.EventId
			});
		}

		protected void OnExitMission()
		{
			using (UserReadGuard userReadGuard = AppModel.ReadUser())
			{
				AllianceMission allianceMission = userReadGuard.Alliance.Missions.GetAllianceMission(base.EventId);
				if (allianceMission == null)
				{
					return;
				}
				// Does nothing when the mission can no longer be found.
				new SetUserAllianceMissionStateCmd(userReadGuard.Alliance.Id, allianceMission.Id).Execute();
			}
		}
	}
}
