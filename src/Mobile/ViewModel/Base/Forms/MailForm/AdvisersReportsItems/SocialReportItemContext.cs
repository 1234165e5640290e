/*
 * Turns an alliance or resource-delivery mail message into a report entry for the advisers' mail
 * list. Set maps the message type onto a local report category, loads the resources or alliance
 * achievement, picks an avatar from the message notes, and stores the alliance id and location
 * used later. ShowDetails and OnLocationImageClick read that stored state, so Set must run before
 * them. A resource report with no alliance id counts as simple and opens no details.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay.Alliances;
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Messages.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.AllianceDescription;
using Assets.Mobile.ViewModel.Base.Forms.Embassy;
using Assets.Mobile.ViewModel.Base.Forms.Embassy.EmbassyItems;
using Assets.Mobile.ViewModel.Base.Managers;
using System;
using UnityEngine;
 
namespace Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems
{
   public class SocialReportItemContext : BaseReportContext
   {
      /// <summary>
      /// Local categories stored in ReportType as ints; several message type ids collapse onto one
      /// value.
      /// </summary>
      public enum Type
      {
         ResourcesArrived
         ,
         AllianceAccepted
         ,
         AllianceDeclined
         ,
         AllianceAchievementCompleted
         ,
         AllianceRemoved
         ,
         AllianceRankChanged
      }
 
      #region private fields
 
      /// <summary>
      /// Set only when the location note supplies the avatar; OnLocationImageClick uses it to open
      /// the map.
      /// </summary>
      private MapPos _locationMapPos;
      /// <summary>
      /// Null means the message carries no alliance; that makes a resource report simple and sends
      /// ShowDetails to the alliance list tab.
      /// </summary>
      private long? _allianceId;
 
      #endregion
 
      #region public fields
 
      public readonly AchieveItemContext AllianceAchievement = new AchieveItemContext();
      public readonly AvatarExtendedContext AvatarContext = new AvatarExtendedContext();
      public readonly ResourcesContext Resources = new ResourcesContext();
      /// <summary>
      /// Cached result of CheckSimple, refreshed at the end of Set.
      /// </summary>
      public readonly BoolProperty IsSimple = new BoolProperty();
 
      #endregion
 
      #region constructor
 
      public SocialReportItemContext()
      {
         
      }
 
      #endregion
 
      #region public methods
 
      #region base overrides
 
      public override void Set(Parameters value)
      {
         base.Set(value);
 
         // A null value leaves every field from an earlier Set in place.
         if (value == null)
            return;
 
         // Resets to an empty resource set so that only resource-arrival messages show amounts;
         // message types not listed below leave ReportType as it was.
         Resources.Set(new Core.Model.Gameplay.Common.Resources());
 
         _allianceId = value.Message.Body.AllianceId;
 
         switch (value.Message.Body.TypeId)
         {
            case MessageTypeId.AllianceInvited:
            case MessageTypeId.AllianceRequestAccepted:
            case MessageTypeId.AllianceMemberAdded:
               {
                  ReportType.Set((int) Type.AllianceAccepted);
                  break;
               }
            case MessageTypeId.AllianceRequestDeclined:
               {
                  ReportType.Set((int) Type.AllianceDeclined);
                  break;
               }
            case MessageTypeId.AllianceAchievementCompleted:
               {
                  ReportType.Set((int) Type.AllianceAchievementCompleted);
                  // The achievement loads only when its type id is present; a missing alliance id
                  // is passed on as 0.
                  if (value.Message.Body.AllianceAchievementTypeId != null)
                     AllianceAchievement.Set(new AchieveItemContext.Params
                        {
                           AchievementType = value.Message.Body.AllianceAchievementTypeId.Value,
                           Level = value.Message.Body.AllianceAchievementLevel,
                           AllianceId = _allianceId ?? 0
                        });
                  break;
               }
            case MessageTypeId.AllianceRemoved:
            case MessageTypeId.AllianceMemberDeleted:
               {
                  ReportType.Set((int) Type.AllianceRemoved);
                  break;
               }
            case MessageTypeId.AllianceRankChanged:
            case MessageTypeId.AllianceMemberRankChanged:
               {
                  ReportType.Set((int) Type.AllianceRankChanged);
                  break;
               }
            case MessageTypeId.ResourcesArrived:
            case MessageTypeId.DynamicMineResourcesArrived:
            {
               ReportType.Set((int) Type.ResourcesArrived);
               Resources.Set(value.Message.Body.Resources);
               break;
            }
         }
 
         // Avatar priority is the user note, then the location note, then the raid location; only
         // the location note records a map position.
         var outNotes = AdvisersReportHelper.GetNotes(value.Message);
 
         if (outNotes.UserNote != null)
         {
            AvatarContext.Set(outNotes.UserNote);
         }
 
         else if (outNotes.LocationNote != null)
         {
            _locationMapPos = outNotes.LocationNote.MapPos;
            AvatarContext.Set(outNotes.LocationNote);
         }
         else if (outNotes.RaidLocation != null)
            AvatarContext.Set(outNotes.RaidLocation);
 
         // Runs last because CheckSimple reads the ReportType and _allianceId set above.
         IsSimple.Set(CheckSimple());
      }
 
 
      public override void ShowDetails()
      {
         base.ShowDetails();
 
         if (CheckSimple())
            return;
 
         var myAlliance = false;
         var hasAlliance = false;
 
         // Without an alliance id, hasAlliance stays false and the alliance list tab opens.
         if (_allianceId != null)
         {
            using (var userGuard = AppModel.ReadUser())
            {
               hasAlliance = userGuard.Alliance.HasAlliance;
               myAlliance = ((userGuard.Alliance.HasAlliance) && (userGuard.Alliance.Id == _allianceId.Value));
               if (!myAlliance)
               {
                  // A note for this alliance that has a deletion time also counts as the player's
                  // own alliance, so the info tab opens instead of the description form.
                  var note = AppModel.AllianceNotes[_allianceId.Value];
                  if ((note != null) && (note.DeletionTime != null))
                     myAlliance = true;
               }
            }
         }
 
         // No alliance opens the alliance list tab, the player's own alliance opens the info tab,
         // and any other alliance opens its description form by _allianceId.
         if (!hasAlliance)
            AppViewModel.Forms.Open(FormType.EmbassyForm, new EmbassyContext.State
               {
                  TabToOpen = EmbassyContext.Tab.Alliances
               });
         else
         {
            if (myAlliance)
               AppViewModel.Forms.Open(FormType.EmbassyForm, new EmbassyContext.State
                  {
                     TabToOpen = EmbassyContext.Tab.AllianceInfo
                  });
            else
               AppViewModel.Forms.Open(FormType.AllianceDescriptionForm, new AllianceDescriptionContex.State
                  {
                     AllianceId = _allianceId.Value
                  });
         }
      }
 
      #endregion
 
      #region event handlers
 
      public void OnLocationImageClick()
      {
         // Works only for resource reports whose avatar came from a location note; the map opens
         // first, then the current form closes.
         if (((Type) ReportType.Value == Type.ResourcesArrived) && (_locationMapPos != null))
         {
            AppViewModel<MainSceneManager>.Impl.OpenMap(_locationMapPos);
            AppViewModel.Forms.Close();
         }
      }
 
      #endregion
 
      #endregion
 
 
      #region private methods
 
      private bool CheckSimple()
      {
         // For example, a DynamicMineResourcesArrived message with no alliance id is simple, while
         // the same message with an alliance id is not.
         return ((Type) ReportType.Value == Type.ResourcesArrived) && (_allianceId == null);
      }
 
      #endregion
   }
}
