/*
 * Extends the report row for scientific adviser messages: researched technologies and drawing
 * parts, new raid locations, teleport outcomes and expired dynamic-mine targets. Set maps each
 * message type to a ReportType value, fills the avatar, stores TechId or _locationId, and then
 * derives IsSimple. ShowDetails uses those stored values to open the tech info form, the radar, or
 * the map at a raid location. Delete and ShowDetails both attempt the same client-side quest
 * completion for technology and drawing reports.
 */
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Messages.Data;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Raids.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.Radar;
using Assets.Mobile.ViewModel.Base.Forms.TechInfo;
using Assets.Mobile.ViewModel.Base.Managers;

namespace Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems
{
	public class ScientificReportItemContext : BaseReportContext
	{
		public enum Type
		{
			TechnologyResearched,
			DrawingPartResearched,
			RaidLocationAdded,
			TeleportSuccess,
			TeleportFailed,
			DynamicMineTargetMineHasExpired
		}

		public readonly BoolProperty WizardTarget = new BoolProperty();		
		public readonly BoolProperty IsSimple = new BoolProperty();
		public readonly IntProperty TechId = new IntProperty();
		public readonly AvatarExtendedContext AvatarContext = new AvatarExtendedContext();

		/// <summary>
		/// Типы сообщений, у которых есть кнопка загона для обзора
		/// </summary>
        private readonly MessageTypeId[] complexTypes = new[]
                                                       {
                                                           MessageTypeId.RaidLocationAdded, 
                                                           MessageTypeId.TechnologyResearched,
		                                                    MessageTypeId.DrawingPartResearched, 
                                                       };

		/// <summary>
		/// Stored only for RaidLocationAdded messages; ShowDetails looks the location up again by
		/// this id.
		/// </summary>
		private long _locationId;

		public ScientificReportItemContext()
		{
		}

		public override void Set(Parameters value)
		{
			base.Set(value);

			// The base Set also returns on null, so a null value changes nothing.
			if (value == null)
				return;			

			var body = value.Message.Body;
			switch (body.TypeId)
			{
				case MessageTypeId.TechnologyResearched:
					ReportType.Set((int)Type.TechnologyResearched);
					// With no technology id, TechId and the avatar keep their earlier values; when
					// the id is present, TechnologyLevel is read with .Value as well.
					if(body.TechnologyId != null)
					{
						TechId.Set(body.TechnologyId.Value);
						AvatarContext.SetTechnology(body.TechnologyId.Value, body.TechnologyLevel.Value);
					}
					break;
				case MessageTypeId.DrawingPartResearched:
                    // Compares the drawing type with one fixed drawing id from static data; a
                    // match makes the report non-simple.
                    WizardTarget.Set(body.DrawingPart.TypeId == StaticData.GetDrawingId(1076));
					ReportType.Set((int)Type.DrawingPartResearched);
					TechId.Set(StaticData.GetTechnologyId(body.DrawingPart.TypeId));
					break;
				case MessageTypeId.RaidLocationAdded:
					ReportType.Set((int)Type.RaidLocationAdded);
					if (body.RaidLocationId != null)
					{
						_locationId = body.RaidLocationId.Value;
						
						RaidLocation location;
						using (var user = AppModel.ReadUserOrUseCurrent())
						{
							// The location may not be found, in which case null is passed to the
							// avatar.
							location = user.Raids.Locations.FirstOrDefault(_ => _.Id == _locationId);
						}
						AvatarContext.Set(location);
					}
					break;
				case MessageTypeId.TeleportationSucceeded:
					if (body.UserIdTo != null)
					{
						// The avatar comes from the target user's note in AppModel.UserNotes.
						AvatarContext.Set(AppModel.UserNotes[body.UserIdTo.Value]);
					}
					ReportType.Set((int) Type.TeleportSuccess);
					break;
				case MessageTypeId.TeleportationFailed:
				case MessageTypeId.TeleportationTargetHasMoved:
				case MessageTypeId.TeleportationTargetIsInactive:
					ReportType.Set((int) Type.TeleportFailed);
					break;
				case MessageTypeId.DynamicMineTargetMineCantBeAttacked:
					ReportType.Set((int)Type.DynamicMineTargetMineHasExpired);
					var notes = AdvisersReportHelper.GetNotes(value.Message);
					AvatarContext.Set(notes.LocationNote);
					break;
			}
			// IsSimple is false for dynamic-mine reports, wizard-target drawings and the
			// complexTypes entries. For example, a teleport success report ends up simple, while a
			// raid location report does not.
			IsSimple.Set(body.TypeId != MessageTypeId.DynamicMineTargetMineCantBeAttacked
			             && !WizardTarget
			             && !complexTypes.Contains(body.TypeId));
		}

		public override void Delete()
		{
			base.Delete();
			// The quest attempt runs after the removal and only for technology and drawing
			// reports.
			TryCompleteDrawingQuest();
		}

		public override void ShowDetails()
		{
			// The base marks the report read first, for every type.
			base.ShowDetails();
            if (ReportType == (int)Type.DynamicMineTargetMineHasExpired)
                return;
			// Technology and drawing reports go to the tech info form for TechId before the
			// IsSimple check, so they never reach the raid location path.
			if(ReportType == (int)Type.TechnologyResearched || ReportType.Value == (int)Type.DrawingPartResearched)
			{
				using (var user = AppModel.ReadUser())
					QuestCompletionByClient.TryComplete(user, QuestCompletionByClientCode.OpenAdviser, 4);

				AppViewModel.Forms.Open(FormType.TechInfoForm, new TechInfoContext.State(TechId.Value));
				return;
			}
			// Past this point, RaidLocationAdded is the only non-simple type left, since the
			// others have already returned above.
			if (IsSimple)
				return;
			RaidLocation raidLocation;
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				raidLocation = user.Raids.Locations.FirstOrDefault(_ => _.Id == _locationId);
			}
			// A location no longer in the user's list ends the action without any message.
			if (raidLocation == null)
				return;
			if (raidLocation.IsStoryLocation)
			{
				AppViewModel.Forms.Open(FormType.RadarForm, new RadarContext.State(RadarContext.Tab.RaidLocations));
				return;
			}
			// An open location moves the map to its position and closes the form; a closed one
			// only shows an alert.
			if (!raidLocation.Closed)
			{
				AppViewModel<MainSceneManager>.Impl.OpenMap(raidLocation.MapPos, 0);
				AppViewModel.Forms.Close();
			}
			else
			{
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-reportItem-raidLocationIsClosedAlert"));
			}
		}

		private void TryCompleteDrawingQuest()
		{
			if(ReportType != (int)Type.TechnologyResearched && ReportType.Value != (int)Type.DrawingPartResearched)
				return;
			using (var user = AppModel.ReadUserOrUseCurrent())
				QuestCompletionByClient.TryComplete(user, QuestCompletionByClientCode.OpenAdviser, 4);
		}
	}
}
