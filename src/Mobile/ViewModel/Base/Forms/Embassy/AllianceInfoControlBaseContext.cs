/*
 * Fills an alliance info panel for either the player's own alliance or another alliance, and
 * handles the panel's buttons. Set decides which case applies by comparing the given id with the
 * user's alliance. The own case reads the local alliance model at once. The foreign case runs a
 * visit command and fills the same properties from its result when it succeeds. Refresh, which
 * runs on alliance change notifications, repeats that choice from the stored flag and id, so Set
 * must be called before it. Achievements are built into a full list and a top-five short list, and
 * the grid toggle switches between them, while subclasses decide how the members form opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Achievements;
using Assets.Core.Model.Gameplay.Alliances;
using Assets.Core.Model.Gameplay.Alliances.Commands;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using UserEditState = Assets.Core.Model.Network.GameServer.UserEditState;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.ViewModel.Base.Forms.Alliances;
using Assets.Mobile.ViewModel.Base.Forms.Embassy.EmbassyItems;
using Assets.Mobile.ViewModel.Base.Managers;

namespace Assets.Mobile.ViewModel.Base.Forms.Embassy
{
    public abstract class AllianceInfoControlBaseContext : RefreshableContext
    {
        public readonly ContextList<AchieveItemContext> Achievements = new ContextList<AchieveItemContext>();
        public readonly AllianceInfoHeaderContext AllianceInfoHeader = new AllianceInfoHeaderContext();
        public readonly StringProperty MembersQuantity = new StringProperty();
        public readonly StringProperty ShowAchButtonText = new StringProperty();
        public readonly StringProperty EmittersCount = new StringProperty();
        public readonly StringProperty NoviceInfoText = new StringProperty();

        public readonly BoolProperty ShowStatistics = new BoolProperty();
        public readonly BoolProperty ShowDiplomacy = new BoolProperty();        
        public readonly BoolProperty ShowNoviceInfo = new BoolProperty();

        public readonly AllianceCityShortInfoContext AllianceCityInfo = new AllianceCityShortInfoContext();
        public readonly BoolProperty CanBuildAllianceCity = new BoolProperty();
        
        /// <summary>
        /// Holds one entry per enabled achievement type, in static data order; _shortList holds the
        /// five highest levels. SetAllianceAchievements rebuilds both.
        /// </summary>
        readonly List<AchieveItemContext.Params> _fullList = new List<AchieveItemContext.Params>();
        readonly List<AchieveItemContext.Params> _shortList = new List<AchieveItemContext.Params>();                
        /// <summary>
        /// Id from the last Set call; subclasses read it to open forms for that alliance.
        /// </summary>
        protected long _currentAllainceId;
        /// <summary>
        /// True while the full achievement list is showing; Set resets it and
        /// OnAchievContainerClick flips it.
        /// </summary>
        bool _gridOpened;
        bool _usersAlliance;

        protected AllianceInfoControlBaseContext()
        {}

        /// <summary>
        /// Only the user's own alliance changes trigger a refresh; when the panel shows a foreign
        /// alliance, that refresh sends the visit command again.
        /// </summary>
        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Alliance.OnChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            if (_usersAlliance)
                SetOwnAllianceInfo(user);
            else
                SetForeignAllianceInfo();
        }

        public void Set(UserReadGuard user, long allianceId, bool canSeeStatistics, bool canSeeDiplomacy)
        {
            // The panel counts as own only when the user has an alliance and its id matches; every
            // other id goes through the server visit path.
            _usersAlliance = user.Alliance.HasAlliance && user.Alliance.Id == allianceId;
            _currentAllainceId = allianceId;
            // Starting closed keeps the short list and the "show all" label in step.
            _gridOpened = false;
            ShowAchButtonText.SetLocalizedValue("controls-allianceInfoControl-showAll");
            ShowStatistics.Set(canSeeStatistics);
            ShowDiplomacy.Set(canSeeDiplomacy);
            if (_usersAlliance)
                SetOwnAllianceInfo(user);
            else
                SetForeignAllianceInfo();
        }

        void SetForeignAllianceInfo()
        {
            // Input is blocked from the command's start to its finish, and properties change only
            // on success, so after an error the panel keeps its previous values.
            new AllianceVisitCmd(_currentAllainceId)
                .IfStarting(cmd => AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked))
                .IfFinished(cmd => AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked))
                .IfOk(cmd =>
                {
                    var visitCmd = (AllianceVisitCmd) cmd;
                    using (var user = AppModel.ReadUser())
                    {
                        AllianceInfoHeader.Set(user, visitCmd.ResultDto.GameData, visitCmd.ResultDto.Name, visitCmd.ResultDto.RatingLevelPos, visitCmd.ResultDto.RatingValue, _currentAllainceId);
                        SetAllianceAchievements(user, visitCmd.ResultDto.GameData.AchievementData);
                        // The note may be absent, in which case a null city id is passed on.
                        var allianceNote = AppModel.AllianceNotes[_currentAllainceId];
                        AllianceCityInfo.Set(allianceNote?.AllianceCityId, _currentAllainceId);                        
                    }
                    MembersQuantity.Set(visitCmd.ResultDto.GameData.MembershipData.Members.Count);
                    // Missing tower data or a missing id list counts as zero emitters.
                    EmittersCount.SetLocalizedValue("forms-embassy-allianceInfo-emitters", visitCmd.ResultDto.GameData.TowerData?.OccupiedTowerIds?.Count ?? 0);
                }).Execute();
        }

        void SetOwnAllianceInfo(UserReadGuard user)
        {
            AllianceWrapperReadOnly alliance = user.Alliance;
            // The header gets null game data here, unlike the foreign path, which passes the visit
            // result.
            AllianceInfoHeader.Set(user, null, alliance.Name, alliance.RatingLevelPosition, alliance.RatingValue, _currentAllainceId);
            
            AllianceCityInfo.Set(user.Alliance.City.Id, _currentAllainceId);
            
            MembersQuantity.Set(alliance.Membership.Members.Count);
            EmittersCount.SetLocalizedValue("forms-embassy-allianceInfo-emitters", alliance.Towers.OccupiedTowerIds?.Count ?? 0);
            // Novice info is only updated on the own-alliance path, and the text is localized only
            // when it will be shown.
            ShowNoviceInfo.Set(user.Alliance.UserIsTrial);
            if (ShowNoviceInfo)
                NoviceInfoText.SetLocalizedValue("forms-embassyForm-noviceInformation");
            SetAllianceAchievements(user, alliance.Achievement);
        }


        void SetAllianceAchievements(UserReadGuard user, AllianceAchievementData achievementData)
        {
            // All three lists are cleared first, so repeated calls don't pile up entries.
            Achievements.Clear();
            _fullList.Clear();
            _shortList.Clear();
            // Null types and types on the static disabled list are skipped.
            foreach (AllianceAchievementType achievementType in StaticData.Current.AllianceData.AchievementTypes.Where(t => t != null && !IsAchievemntDisabled((int) t.TypeId)))
            {                
                // A type the alliance has no record for gets a level 0 placeholder, so every
                // enabled type still shows.
                var achievement = achievementData.Achievements.FirstOrDefault(a => a.TypeId == achievementType.TypeId) ??
                                new AllianceAchievement {Level = 0, TypeId = achievementType.TypeId, Value = 0};

                var param = new AchieveItemContext.Params()
                {
                    Achievement = achievement,
                    AllianceId = _currentAllainceId,
                    Level = achievement.Level,
                    AchievementType = achievement.TypeId
                };

                _fullList.Add(param);
           }
            // The short list copies the full list and then sorts it by level, highest first.
            _shortList.AddRange(_fullList);
            _shortList.Sort(SortAlliances);
            // Removes from the end down to index 5 and keeps the first five. For example, 8
            // entries lose indices 7, 6 and 5, and with five or fewer nothing is removed.
            for (int i = _shortList.Count - 1; i >= 5; i--)
                _shortList.RemoveAt(i);
            _shortList.TrimExcess();

            Achievements.Set(user, _shortList);
        }

        public void OnAchievContainerClick()
        {                                    
            Achievements.Clear();
            using (UserReadGuard user = AppModel.ReadUser())
            {
                // When closed, the full list is shown and the label becomes "hide". When open, the
                // short list and "show all" come back. The flag flips after that.
                Achievements.Set(user, !_gridOpened ? _fullList : _shortList);
            }
            ShowAchButtonText.SetLocalizedValue( !_gridOpened ? "controls-allianceInfoControl-hide" : "controls-allianceInfoControl-showAll");
            _gridOpened = !_gridOpened;
        }

        public void OnInfoOpen()
        {
            AppViewModel.Forms.Open(
                FormType.AllianceInfoForm,
                new AllianceInfoContext.State()
                {
                    AllianceId = _currentAllainceId
                }
            );
        }

        public void OnMembersOpen()
        {
            OpenAllianceMembersForm();
        }

        public void OnStatisticsOpen()
        {
            AppViewModel.Forms.Open(FormType.AllianceStatiscticsForm, null);
        }

        public void OnEmittersOpen()
        {
            AppViewModel.Forms.Open(FormType.AllianceEmittersForm, new AllianceEmittersContext.State { AllianceId = _currentAllainceId });
        }

        public void OnBuildAllianceCityClick()
        {            
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                // Returns silently when the user has no alliance, a city already exists, or the
                // creation time is unknown.
                if(!user.Alliance.HasAlliance || user.Alliance.City.HasAllianceCity || user.Alliance.CreationTime == null)
                    return;                                   
                // For example, with a minimal age of 7 days and an alliance created 3.5 days ago,
                // 3.5 < 7, so the message box opens and the map does not.
                if ((AppModel.ServerTime.UtcNow - user.Alliance.CreationTime.Value).TotalDays < StaticData.Current.AllianceCityData.MinimalAllianceAgeDays)
                {
                    AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize( "forms-embassy-allianceCity-buildAlert", StaticData.Current.AllianceCityData.MinimalAllianceAgeDays));
                    return;                    
                }
                // The member count is checked only after the age check passes, so at most one
                // message box appears.
                if (user.Alliance.Membership.Members.Count < StaticData.Current.AllianceCityData.MemberRequiredCount)
                {
                    AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-embassy-allianceCity-memberDeficiency", StaticData.Current.AllianceCityData.MemberRequiredCount));
                    return;
                }
            }                                   
            // Runs after the using block has released the user guard.
            AppViewModel<MainSceneManager>.Impl.OpenMap(BaseGlobalMapContext.AllianceCityStates.Build);            
        }

        /// <summary>
        /// Returns only the sign of the level difference, so higher levels sort first. For example,
        /// c1 at level 2 and c2 at level 5 gives Sign(3) = 1, which puts c1 after c2.
        /// </summary>
        private static int SortAlliances(AchieveItemContext.Params c1, AchieveItemContext.Params c2)
        {
            return Math.Sign(c2.Level - c1.Level);
        }

        private static bool IsAchievemntDisabled(int aTypeId)
        {
            var disabled = StaticData.Current.AllianceData.DisabledAchievementTypes;
            // A null disabled list means no type is disabled.
            return disabled != null && disabled.Contains(aTypeId);
        }

        /// <summary>
        /// Called from OnMembersOpen.
        /// </summary>
        protected abstract void OpenAllianceMembersForm();
    }
}
