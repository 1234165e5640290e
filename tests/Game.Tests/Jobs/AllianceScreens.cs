using System.Collections.Generic;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay.Achievements;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Alliances.Help.Data;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Forms.AllianceBroadcastMessage;
using Assets.Mobile.ViewModel.Base.Forms.AllianceDescription;
using Assets.Mobile.ViewModel.Base.Forms.AllianceEffectsForm;
using Assets.Mobile.ViewModel.Base.Forms.AllianceMissionForm;
using Assets.Mobile.ViewModel.Base.Forms.Alliances;
using Assets.Mobile.ViewModel.Base.Forms.AllianceSettings;
using Assets.Mobile.ViewModel.Base.Forms.Embassy;
using Assets.Mobile.ViewModel.Base.Forms.TowerTroopsPermissionsForm;
using Assets.Mobile.ViewModel.Base.Popups;
using Assets.Mobile.ViewModel.Base.Popups.AllianceHelp;
using Assets.Mobile.ViewModel.Military.Forms.AllianceMembers;
using Game.Tests.Views;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// The alliance's screens that their openers give a state, made as they make it for the user
    /// of the data files (leading alliance 501, with its city 9001 and towers 7001 and 7002).
    /// </summary>
    public sealed class AllianceScreens : IScreenStates
    {
        public IEnumerable<ScreenOpening> Openings
        {
            get
            {
                // The embassy building's tap, with an alliance.
                yield return Form(FormType.EmbassyForm, () => new EmbassyContext.State { TabToOpen = EmbassyContext.Tab.AllianceInfo });
                // The alliance info's members, info, towers buttons and the embassy's settings.
                yield return Form(FormType.AllianceMembersForm, () => new MilitaryClanMembersFormContext.State { AllianceId = Own() });
                yield return Form(FormType.AllianceInfoForm, () => new AllianceInfoContext.State { AllianceId = Own() });
                yield return Form(FormType.AllianceEmittersForm, () => new AllianceEmittersContext.State { AllianceId = Own() });
                yield return Form(FormType.AllianceSettingsForm, () => new AllianceSettingsContext.State { AllianceId = Own() });
                // A row of the alliances to enter.
                yield return Form(FormType.AllianceDescriptionForm, () => new AllianceDescriptionContex.State { AllianceId = 502 });
                // A tower garrison's return rights.
                yield return Form(FormType.TowerTroopsPermissionsForm, () => new TowerTroopsPermissionsContext.State { AllianceId = Own(), IsReturnAttackPermissions = true });
                // The members' "write to all", then the recipients' write.
                yield return Form(PopupType.AllianceMessageRecipientsPopup, () => new AllianceMessageRecipientsContext.State(3));
                yield return Form(FormType.AllianceBroadcastMessageForm, () => new AllianceBroadcastMessageContext.State { MessagesAmount = 3, RankIds = new List<int> { (int)AllianceMemberRankId.Deputy } });
                // A member row's rank button.
                yield return Form(PopupType.ChangeRankPopup, () => new ChangeRankContext.State { UserId = 3003, Rank = AllianceMemberRankId.Recruit });
                // An achievement of the alliance info.
                yield return Form(PopupType.AllianceAchievementPopup, () => new AllianceAchievementPopupContext.State
                {
                    AllianceId = Own(), AchievementTypeId = AllianceAchievementTypeId.BrotherhoodOfSteel, Level = 2, Value = 640, UserCanTakeBonus = true
                });
                // The events' alliance mission.
                yield return Form(FormType.AllianceMissionForm, () => new AllianceMissionContext.State { MissionId = 2 });
                // The header's effects and a rival's bonuses row.
                yield return Form(PopupType.AllianceEffectsPopup, () => new AllianceEffectsPopupContext.State(Own()));
                yield return Form(FormType.AllianceEffectsForm, () => new AllianceEffectsFormContext.State { AllianceId = 502 });
                // A tower's call for the alliance's help.
                yield return Form(PopupType.AttackAllianceHelpPopup, () => new AllianceHelpPopupBaseContext.State(AllianceHelpRequestTypeId.AttackTower, 7001));
                // A city technology's missing points and requirements.
                yield return Form(PopupType.PurchaseAllianceTechnologyPointsPopup, () => new PurchaseAllianceTechnologyPointsContext.State { TechId = 32 });
                yield return Form(PopupType.AllianceCityRequiredTechnologiesPopup, () => new AllianceCityRequiredTechnologiesPopupContext.State { TechTypeId = 31, Level = 2 });
                // A city place on the map, its move, and the city's own menu.
                yield return Form(PopupType.GlobalMapAllianceCityPlacePopup, () => new MapPos(33, 25));
                yield return Form(PopupType.AllianceCityTeleportPopup, () => new MapPos(33, 25));
                yield return Form(PopupType.GlobalMapAllianceCityMenuPopup, () => AppModel.LocationNotes[9001]);
            }
        }

        private static ScreenOpening Form(System.Enum screen, System.Func<object> state)
        {
            return new ScreenOpening { Screen = screen, State = state };
        }

        private static long Own()
        {
            using (var user = AppModel.ReadUser())
                return user.Alliance.UserAllianceId.Value;
        }
    }
}
