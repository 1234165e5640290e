/*
 * Fills a battle report form's bindable properties from one mail message in the user's message
 * repository, and handles the form's buttons. Refresh calls SetParameters, which finds the message
 * by CurrentState.MessageId, marks it read and branches on the message type to fill a
 * reinforcement, battle-result or novice-protection view; alliance city info and report navigation
 * are filled for every type afterwards. Inside SetBattleResult the order of steps matters, because
 * later flags such as sharing availability and the action panel read properties set by earlier
 * steps. The UI callbacks look the message up again by CurrentState.MessageId and open the battle
 * animation, hospital, troops sending, a Facebook share or an alliance help request.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.AbTests;
using Assets.Core.Model.Common.SocialInteraction.Facebook.Sharing;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Help.Data;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Messages.Data;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Raids.Data;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Controls.MainScene;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.AutoOpenQueries;
using Assets.Mobile.ViewModel.Base.Controls.TrophyItems;
using Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems;
using static Assets.Mobile.ViewModel.Base.Forms.Questinfo.Trophies;
using Assets.Mobile.ViewModel.Base.Forms.ShieldEffect;
using Assets.Mobile.ViewModel.Base.Forms.TroopsSending;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Managers;
using TroopsHelpers = Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;

namespace Assets.Mobile.ViewModel.Base.Forms.MailForm
{
    public partial class BattleResultContext : FormContext<BattleResultContext.State>
    {
        #region Fields

        /// <summary>
        /// Set only by SetBattleResult from the report's attacker; CreateAllianceHelpRequest does
        /// nothing while it is null.
        /// </summary>
        protected long? AttackerUserId;

        public readonly MilitaryReportItemContext ReportItemContext = new MilitaryReportItemContext();

        /// <summary>
        /// Holds the int value of a Types member: Reinforcement, Intelligence or BattleResult.
        /// </summary>
        public readonly IntProperty ReportType = new IntProperty();

        public readonly ContextList<TrophyItemBattleResultContext> Trophies = 
            new ContextList<TrophyItemBattleResultContext>();

        public readonly BoolProperty ActionPanelActivity = new BoolProperty();

        public readonly BoolProperty CanUseHospital = new BoolProperty();

        public readonly BoolProperty NeedAdditionalTroops = new BoolProperty();

        public readonly BoolProperty CanUseAllianceHelp = new BoolProperty();

        public readonly StringProperty AdditionalTroopsText = new StringProperty();

        public readonly BattleResultTroopsContext ReinforsmentTroops = new BattleResultTroopsContext();

        public readonly BoolProperty IsIntelligentSuccess = new BoolProperty();

        public readonly BoolProperty IsIntelligentResultVisible = new BoolProperty();

        public readonly BoolProperty ShowIntelligentResources = new BoolProperty();

        public readonly BoolProperty IsIntelligentResourcesEmpty = new BoolProperty();

        public readonly ResourcesContext IntelligentSectorResources = new ResourcesContext();

        public readonly BoolProperty IsIntelligentTroopEmpty = new BoolProperty();

        public readonly BattleResultTroopsContext IntelligentTroops = new BattleResultTroopsContext();

        /// <summary>
        /// Filled from CheckIfBattleCanBeShown, which returns false in this class unless a subclass
        /// overrides it.
        /// </summary>
        public readonly BoolProperty BattleCaBeShow = new BoolProperty();

        /// <summary>
        /// The "First" side is the viewing user when that user attacked (and the attacker notes are
        /// not IsMorgana); otherwise it is the defender. The "Second" properties show the other
        /// side.
        /// </summary>
        public readonly BoolProperty FirstWin = new BoolProperty(true);

        public readonly NoteContext FirstNote = new NoteContext();

        public readonly BattleResultTroopsContext FirstTroops = new BattleResultTroopsContext();

        public readonly IntProperty FirstAttackLosses = new IntProperty();

        public readonly IntProperty FirstDefenseLosses = new IntProperty();

        public readonly BoolProperty SecondWin = new BoolProperty();

        public readonly NoteContext SecondNote = new NoteContext();

        public readonly BattleResultTroopsContext SecondTroops = new BattleResultTroopsContext();

        public readonly IntProperty SecondAttackLosses = new IntProperty();

        public readonly IntProperty SecondDefenseLosses = new IntProperty();

        /// <summary>
        /// Holds the int value of MilitaryReportItemContext.Result; GetFacebokSharingStatus,
        /// ProcessAppRate and Share compare it with Positive.
        /// </summary>
        public readonly IntProperty ResultType = new IntProperty();

        public readonly BoolProperty ShowContent = new BoolProperty();

        /// <summary>
        /// True only for a battle result whose alliance city was downgraded and whose city location
        /// note has city info.
        /// </summary>
        public readonly BoolProperty AllianceCityInfoVisibility = new BoolProperty();
        public readonly StringProperty AllianceCityLevel = new StringProperty();

        public readonly ShieldEffectContext ShieldEffect = new ShieldEffectContext();

        public readonly BoolProperty IsFbSharingAvailable = new BoolProperty();

        /// <summary>
        /// Form state: MessageId selects the report to show; ShowBattle asks ValidateOpend to play
        /// the battle animation first.
        /// </summary>
        public class State
        {
            public long MessageId;
            public bool ShowBattle;
        }

        /// <summary>
        /// Both flags are reset and refilled by GetDynamicMineInfo for every battle result, then
        /// read by UpdateAdditionalTroopsRequirement and AdditionalTroopsCallback.
        /// </summary>
        private bool _isDynamicMine;
        private bool _isDynamicMineExpired;

        #endregion

        #region Class lifecycle

        /// <summary>
        /// Subscribed here and removed in OnDisabled, so clicks are only handled while the form is
        /// enabled.
        /// </summary>
        protected override void OnEnabled()
        {
            ReportItemContext.NavigationButtonClick += OnNavigationButtonClick;
        }

        protected override void OnDisabled()
        {
            ReportItemContext.NavigationButtonClick -= OnNavigationButtonClick;
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Hides the content, switches the state to the chosen message and marks the context dirty;
        /// ShowContent becomes true again only when Refresh runs.
        /// </summary>
        protected virtual void OnNavigationButtonClick(long messageId)
        {
            ShowContent.Set(false);
            CurrentState.MessageId = messageId;
            MarkAsDirty();
        }

        #endregion

        #region Overrides

        /// <summary>
        /// ShowContent is set after SetParameters, so the content is revealed only once all
        /// properties have been filled.
        /// </summary>
        protected override void Refresh(UserReadGuard user)
        {
            SetParameters(user);
            ShowContent.Set(true);
        }

        #endregion

        #region Base members
        /// <summary>
        /// Stored in ReportType as ints: BattleResult = 0, Intelligence = 1, Reinforcement = 2.
        /// </summary>
        enum Types
        {
            BattleResult,
            Intelligence,
            Reinforcement
        }

        protected void SetParameters(UserReadGuard user)
        {
            // Without a state, the form picks the first message whose battle result names the
            // current user as defender. If there is none, MessageId stays 0 and the lookup below
            // only succeeds if a message has that id.
            if (CurrentState == null)
            {
                CurrentState = new State();
                Message mes = user.Messages.Repository.Messages.FirstOrDefault(x => x.Body.BattleResult != null && x.Body.BattleResult.DefenderUserId == user.Id);
                if (mes != null) CurrentState.MessageId = mes.Header.Id;
            }

            Message message = user.Messages.Repository.Messages.FirstOrDefault(m => m.Header.Id == CurrentState.MessageId);
            
            if (message == null)//MESSAGE CLEANING after open
            {
                // Close is followed by return, so none of the properties are touched for a missing
                // message.
                Close();
                return;
            }

            // Marking as read comes before filling, so the report item below is always shown as
            // read.
            MarkAsRead(message);

            SetReportItem(user, new BaseReportContext.Parameters { Message = message });

            // Any message type other than these four throws InvalidOperationException.
            switch (message.Body.TypeId)
            {
                case MessageTypeId.ReinforcmentArrived:
                case MessageTypeId.TroopsSentBack:
                    SetReinforcments(user, message);
                    break;

                case MessageTypeId.BattleResult:
                    SetBattleResult(user, message);
                    // Must run after SetBattleResult, because ProcessAppRate reads the ResultType
                    // set there.
                    ProcessAppRate(message);
                    break;
                case MessageTypeId.UserUnderNoviceProtection:
                    SetBattleResultWithNoviceProtect(user, message);
                    break;

                default:
                    throw new InvalidOperationException("Invalid message type id");

            }

            // Runs for every type; SetAllianceCityInfo hides the city info when the message has no
            // battle result.
            SetAllianceCityInfo(message.Body.BattleResult);
            ReportItemContext.SetNavigation(user);
        }

        /// <summary>
        /// Virtual hook; IsRead is forced to true even when MarkAsRead skipped writing, for example
        /// while the app is inactive.
        /// </summary>
        protected virtual void SetReportItem(UserReadGuard user, BaseReportContext.Parameters parameters)
        {
            ReportItemContext.Set(user, parameters);
            ReportItemContext.IsRead.Set(true);
        }

        /// <summary>
        /// Shows arriving or returned troops as one friendly report: intelligence and action panel
        /// flags are cleared, the troops are listed as foreign alien troops, and their full power
        /// goes into the First losses properties.
        /// </summary>
        private void SetReinforcments(UserReadGuard user, Message message)
        {
            // A sender id of 0 completes the client quest OpenAdviser with count 1.
            if (message.Body.UserIdFrom != null && message.Body.UserIdFrom.Value == 0)
                QuestCompletionByClient.TryComplete(user, QuestCompletionByClientCode.OpenAdviser, 1);

            ReportType.Set((int)Types.Reinforcement);

            Trophies.Clear();
            IsIntelligentSuccess.Set(false);
            IsIntelligentResultVisible.Set(false);

            ReinforsmentTroops.Set(user, message.Body.Troops, TroopsHelpers.TroopsFilterCategories.AlienTroops,
                TroopsOwnerType.Foreign);

            NeedAdditionalTroops.Set(false);
            CanUseHospital.Set(false);
            CanUseAllianceHelp.Set(false);
            ActionPanelActivity.Set(false);
            IsFbSharingAvailable.Set(false);

            ResultType.Set((int)MilitaryReportItemContext.Result.Positive);
            TitleText.SetLocalizedValue("forms-battleResultForm-title");
            ShieldEffect.SetEmpty();

            // Without a sender, FirstNote keeps whatever it showed before.
            if (message.Body.UserIdFrom != null)
            {
                FirstNote.Set(AppModel.UserNotes[message.Body.UserIdFrom.Value]);
            }

            // Power is computed over the troops in the message, with bonuses, not over any losses.
            SetPowerOfLosses(user, message.Body.Troops, FirstAttackLosses, FirstDefenseLosses, true);
        }

        /// <summary>
        /// Marks the sector as a dynamic mine only when the viewer attacked a location sector. In
        /// every other case, and when the location note is missing, it stays "not a mine, expired".
        /// </summary>
        private void GetDynamicMineInfo(BattleResult br, long userId)
        {
            _isDynamicMineExpired = true;
            _isDynamicMine = false;

            // A sector of type UserOrLocation with a negative owner id refers to a location note keyed by
            // the negated id. For example, SectorUserId -42 reads LocationNotes[42].
            if (br.AttackerUserId == userId &&
                br.SectorTypeId == MapObjectTypeId.UserOrLocation && br.SectorUserId < 0)
            {
                LocationNote note = AppModel.LocationNotes[-br.SectorUserId];
                if (note == null) return;

                _isDynamicMine = note.IsDynamicMine;
                if (_isDynamicMine)
                    _isDynamicMineExpired = note.IsExpiredDynamicMine();
            }
        }

        /// <summary>
        /// The attacker hit novice protection, so the defender is shown first as not winning and
        /// the attacker second as winning. If either user id is missing, nothing is changed.
        /// </summary>
        private void SetBattleResultWithNoviceProtect(UserReadGuard user, Message message)
        {
            if (message.Body.UserIdFrom == null || message.Body.UserIdTo == null) return;
            var attackerNotes = AdvisersReportHelper.GetNotes(user, message.Body.UserIdFrom.Value);
            var defenderNotes = AdvisersReportHelper.GetNotes(user, message.Body.UserIdTo.Value);
            UpdateNote(FirstNote, defenderNotes);
            UpdateNote(SecondNote, attackerNotes);

            FirstWin.Set(false);
            SecondWin.Set(true);

            FirstTroops.Set(user, message.Body.Troops, TroopsOwnerType.Own);
            // The second side gets null troops, so no opponent troops are listed.
            SecondTroops.Set(user, null, TroopsOwnerType.Own);

            ShieldEffect.Set(EffectTypeId.UserFullProtection, false, true, false, "forms-battleResult-targetHasNoviceProtectionText");
            ResultType.Set((int)MilitaryReportItemContext.Result.Negative);
            TitleText.Set(AdvisersReportHelper.GetBattleResultTypeTitle(MilitaryReportItemContext.Result.Negative));
            CanUseAllianceHelp.Set(false);
            Trophies.Clear();
        }

        private void SetBattleResult(UserReadGuard user, Message message)
        {
            BattleResult br = message.Body.BattleResult;
            // Kept for CreateAllianceHelpRequest.
            AttackerUserId = br.AttackerUserId;
            
            
            Trophies.Set(user, GetTrophiesContexts(user, message.Body));

            // The perspective user is the message's RefUserId when present, otherwise the current
            // user; the side selection below compares against it.
            long userId = message.Header.RefUserId ?? AppModel.UserId;

            var attackerNotes = AdvisersReportHelper.GetAttackerNotes(user, message);
            var defenderNotes = AdvisersReportHelper.GetDefenderNotes(user, message);

            // Must run before UpdateAdditionalTroopsRequirement, which reads the mine flags.
            GetDynamicMineInfo(br, userId);

            BattleCaBeShow.Set(CheckIfBattleCanBeShown(br));

            // The viewer's side won when "viewer is attacker" equals AttackerWon. Example: viewer
            // defends and AttackerWon is false, so false == false gives true, and the defender is
            // shown as the winner.
            FirstWin.Set((br.AttackerUserId == userId && !attackerNotes.IsMorgana) == br.AttackerWon);

            Troops ftroops, ltroops;
            if (br.AttackerUserId == userId && !attackerNotes.IsMorgana)
            {
                UpdateNote(FirstNote, attackerNotes);
                UpdateNote(SecondNote, defenderNotes);
                SecondWin.Set(!br.AttackerWon);
                // For an attacking viewer, friendly-only figures are preferred and the overall
                // figures are the fallback when those are null.
                ftroops = br.FriendlyTroopsInitial ?? br.TroopsInitial;
                ltroops = br.FriendlyTroopsLosses ?? br.TroopsLosses;
            }
            else
            {
                UpdateNote(FirstNote, defenderNotes);
                UpdateNote(SecondNote, attackerNotes);
                SecondWin.Set(br.AttackerWon);
                bool opponentIsCity = defenderNotes.LocationNote != null && defenderNotes.LocationNote.IsCity;
                // An alliance lead viewing a battle at a city sees only the friendly figures,
                // which are not replaced by the overall ones when null.
                if (user.Alliance.IsAllianceLead && opponentIsCity)
                {
                    ftroops = br.FriendlyTroopsInitial;
                    ltroops = br.FriendlyTroopsLosses;
                }
                else
                {
                    ftroops = br.TroopsInitial;
                    ltroops = br.TroopsLosses;
                }
            }

            FirstTroops.Set(user, ftroops, ltroops, br.AttackerTroopsOrder, TroopsOwnerType.Own);

            // When the viewer defended a dynamic mine against an occupation, the opponent's losses
            // are limited to the Attacking troop kind; otherwise all kinds are shown.
            TroopsKindId ltroopsType = TroopsKindId.All;
            if (br.AttackerUserId != userId)
                if (br.AttackerTroopsOrder == TroopsOrderId.Occupation && br.SectorTypeId == MapObjectTypeId.UserOrLocation &&
                    br.SectorUserId < 0)
                {
                    LocationNote note = AppModel.LocationNotes[-br.SectorUserId];
                    if (note != null && note.IsDynamicMine)
                        ltroopsType = TroopsKindId.Attacking;
                }
            SecondTroops.Set(user, br.OpponentTroopsInitial, br.OpponentTroopsLosses, br.AttackerTroopsOrder,
                TroopsOwnerType.Foreign, ltroopsType);

            switch (br.AttackerTroopsOrder)
            {
                case TroopsOrderId.Intelligence:
                    ReportType.Set((int)Types.Intelligence);
                    IsIntelligentSuccess.Set(br.AttackerWon);
                    // A null IntelligenceResult counts as a failed mission; the || and && checks
                    // below stop before it is dereferenced.
                    var intelligentMissionFailed = br.IntelligenceResult == null;
                    ShowIntelligentResources.Set(!intelligentMissionFailed &&
                                                 AdvisersReportHelper.IsUserSector(br));
                    IsIntelligentResourcesEmpty.Set(intelligentMissionFailed ||
                                                    br.IntelligenceResult.Resources.IsEmpty());
                    IsIntelligentTroopEmpty.Set(intelligentMissionFailed || br.IntelligenceResult.Troops == null);
                    if (!intelligentMissionFailed)
                    {
                        IntelligentSectorResources.Set(br.IntelligenceResult.Resources, string.Empty, null, 0);
                        IntelligentTroops.Set(user, br.IntelligenceResult.Troops,
                            "forms-battleResultForm-noTroopsDetected", TroopsOwnerType.Foreign);
                        // Reads back the three properties set just above: the result section shows
                        // if any of resources, resource values or troops is there to display.
                        IsIntelligentResultVisible.Set(ShowIntelligentResources || !IsIntelligentResourcesEmpty ||
                                                       !IsIntelligentTroopEmpty);
                    }
                    else
                    {
                        IsIntelligentResultVisible.Set(false);
                    }
                    break;
                default:
                    IsIntelligentSuccess.Set(false);
                    IsIntelligentResultVisible.Set(false);
                    ReportType.Set((int)Types.BattleResult);
                    break;
            }

            // Uses the overall initial and loss figures, not the side-specific ftroops and
            // ltroops.
            bool troopsExist = br.TroopsInitial != null && !br.TroopsInitial.IsEmpty &&
                               br.TroopsLosses != null && !br.TroopsLosses.IsEmpty;
            // The deadline for healing is the battle time plus the resurrection day limit.
            // Example: a limit of 3 days and a battle on day 10 give day 13; the hospital is
            // offered until the normalized user time passes it.
            DateTime battleDate =
                message.Body.Time.AddDays(StaticData.Current.ResurrectionData.TroopsResurrectionDaysLimit);
            // Also excludes reports whose attacker id equals the negated current user id, and
            // requires FirstTroops to report losses a hospital can take.
            CanUseHospital.Set(troopsExist &&
                               message.Body.BattleResult.AttackerUserId != AppModel.UserId * -1 &&
                               FirstTroops.HasLossesForHospital && battleDate >= user.Normalization.Time);

            // Must run before GetFacebokSharingStatus and ActionPanelActivity, which both read
            // NeedAdditionalTroops.
            UpdateAdditionalTroopsRequirement(user, br);

            MilitaryReportItemContext.Result result = AdvisersReportHelper.GetWonState(message)
                ? MilitaryReportItemContext.Result.Positive
                : MilitaryReportItemContext.Result.Negative;
            // Set before GetFacebokSharingStatus, which compares ResultType with Positive.
            ResultType.Set((int)result);
            IsFbSharingAvailable.Set(GetFacebokSharingStatus(br));
            // The action panel is shown when any one of its four actions is available.
            ActionPanelActivity.Set(CanUseHospital || NeedAdditionalTroops || BattleCaBeShow ||
                                    IsFbSharingAvailable);
            TitleText.Set(AdvisersReportHelper.GetBattleResultTypeTitle(result));

            SetShieldEffect(user, br);

            // The viewer's side uses powers with bonuses; the opponent side uses the pure powers.
            // Both read the current user's troop stats.
            SetPowerOfLosses(user, ltroops, FirstAttackLosses, FirstDefenseLosses, true);
            SetPowerOfLosses(user, message.Body.BattleResult.OpponentTroopsLosses, SecondAttackLosses,
                SecondDefenseLosses);
        }

        /// <summary>
        /// Shows the first defender protection effect that applies. isAttack is true when the
        /// current user is the defender; with no battle result or no effects for the defender, the
        /// shield is cleared.
        /// </summary>
        private void SetShieldEffect(UserReadGuard user, BattleResult br)
        {
            if (br == null)
            {
                ShieldEffect.SetEmpty();
                return;
            }

            var isAttack = br.DefenderUserId == user.Id;

            List<LightEffectItem> effects;
            if (!br.DefenderEffectsByUserId.TryGetValue(br.DefenderUserId, out effects))
            {
                ShieldEffect.SetEmpty();
                return;
            }

            foreach (var effect in effects)
            {
                // Full protection always applies; intelligence protection applies only to an
                // intelligence mission. Any other effect is skipped.
                if (effect.TypeId != EffectTypeId.UserFullProtection &&
                    (effect.TypeId != EffectTypeId.UserProtectionIntelligence ||
                     br.AttackerTroopsOrder != TroopsOrderId.Intelligence)) continue;

                ShieldEffect.Set(
                    effect.TypeId,
                    isAttack,
                    ShieldHelper.CanUseShield(user, effect.TypeId),
                    true);
                // Only the first matching effect is shown.
                return;
            }

            ShieldEffect.SetEmpty();
        }

        /// <summary>
        /// Resource trophies are listed in this order; resource types not in this array never
        /// become trophies.
        /// </summary>
        private static readonly ResourceTypeId[] BattleResourceTypes =
        {
            ResourceTypeId.Money, ResourceTypeId.Uranium, ResourceTypeId.Titanite, ResourceTypeId.GoldMoney,
            ResourceTypeId.Biochips, ResourceTypeId.BlackCrystals, ResourceTypeId.ConstructionItems
        };

        /// <summary>
        /// What the battle of a report brought: experience, the resources robbed or taken in a
        /// raid, the rating points of each kind and the antigen gained. Zero amounts are left out.
        /// </summary>
        public static IEnumerable<Parameters> GetTrophiesContexts(UserReadGuard user, MessageBody body)
        {
            // A lazy iterator: nothing is read until the caller enumerates, and an absent body or
            // battle result yields an empty sequence.
            var br = body == null ? null : body.BattleResult;
            if (br == null)
                yield break;

            if (br.Experience > 0)
                yield return new Parameters { Trophy = Questinfo.Trophies.Types.Experience, DoubleValue = br.Experience, Count = br.Experience };

            // Robbery resources take precedence; raid resources are used only when there is no
            // robbery result.
            var resources = br.RobberyResult != null ? br.RobberyResult.Resources
                : br.RaidResult != null ? br.RaidResult.ResourcesTaken : null;
            if (resources != null)
            {
                foreach (var typeId in BattleResourceTypes)
                {
                    var value = resources.FromType(typeId);
                    if (value > 0)
                        yield return GetResParameters(typeId, value);
                }
            }

            if (br.RatingPointsAttacker > 0)
                yield return GetRatingParameters(RatingTypes.RatingPointsAttacker, br.RatingPointsAttacker);
            if (br.RatingPointsDefender > 0)
                yield return GetRatingParameters(RatingTypes.RatingPointsDefender, br.RatingPointsDefender);
            if (br.RatingPointsRobber > 0)
                yield return GetRatingParameters(RatingTypes.RatingPointsRobber, br.RatingPointsRobber);
            if (br.RatingPointsRaids > 0)
                yield return GetRatingParameters(RatingTypes.RatingPointsRaids, br.RatingPointsRaids);

            // Antigen is nullable and is yielded only when it has a positive value.
            if (br.AntigenGained.HasValue && br.AntigenGained.Value > 0)
                yield return new Parameters { Trophy = Questinfo.Trophies.Types.Antigen, DoubleValue = br.AntigenGained.Value };
        }

        /// <summary>
        /// Builds a resource trophy for one resource type and amount.
        /// </summary>
        private static Parameters GetResParameters(ResourceTypeId typeId, double value)
        {
            var resParameters = new Parameters();
            resParameters.Trophy = Questinfo.Trophies.Types.Resources;
            resParameters.Resource = typeId;
            resParameters.DoubleValue = value;
            return resParameters;
        }

        /// <summary>
        /// Builds a rating trophy for one rating kind and its points.
        /// </summary>
        private static Parameters GetRatingParameters(RatingTypes type, double value)
        {
            var resParameters = new Parameters();
            resParameters.Trophy = Questinfo.Trophies.Types.Rating;
            resParameters.Rating = type;
            resParameters.DoubleValue = value;
            return resParameters;
        }

        /// <summary>
        /// Default hook used by SetBattleResult for BattleCaBeShow; this class never allows it.
        /// </summary>
        protected virtual bool CheckIfBattleCanBeShown(BattleResult br)
        {
            return false;
        }

        /// <summary>
        /// Sums power times count for each unit type. Recon units add to defense but not to attack.
        /// Example: 10 units with attack power 2.5 give 25. Math.Round rounds halves to even, so
        /// 2.5 becomes 2. Null troops leave both properties unchanged.
        /// </summary>
        private void SetPowerOfLosses(UserReadGuard user, Troops troops, IntProperty attack, IntProperty defense,
                                      bool withBonuses = false)
        {
            if (troops != null)
            {
                double attackPower = 0.0f;
                double defensivePower = 0.0f;

                foreach (var pair in troops.CountByType)
                {
                    var sceneObjectType = StaticData.GetObjectType(pair.Key);
                    if (sceneObjectType.TroopsInfo.KindId != TroopsKindId.Recon)
                    {
                        var power = withBonuses
                                        ? user.Troops.GetAttackPower(sceneObjectType)
                                        : user.Troops.GetPureAttackPower(sceneObjectType);
                        attackPower += power*pair.Value;
                    }
                    var defPower = withBonuses
                                       ? user.Troops.GetAverageDefenderPower(sceneObjectType)
                                       : user.Troops.GetPureAverageDefenderPower(sceneObjectType);
                   defensivePower += defPower*pair.Value;
                }

                // The double sums are rounded and cast to int.
                attack.Set((int) Math.Round(attackPower));
                defense.Set((int) Math.Round(defensivePower));
            }
        }

        private void SetAllianceCityInfo(BattleResult battleResult)
        {
            // A null battle result hides the info; the level is read only after visibility is
            // known.
            bool cityInfoShouldBeShown = battleResult != null && GetAllianceCityInfoVisibility(battleResult.AllianceCityInfo);
            AllianceCityInfoVisibility.Set(cityInfoShouldBeShown);

            if (!cityInfoShouldBeShown) return;

            AllianceCityLevel.Set(battleResult.AllianceCityInfo.NewLevel);
        }

        /// <summary>
        /// True only when city info exists, the city's location note exists with CityInfo, and the
        /// city was downgraded.
        /// </summary>
        private static bool GetAllianceCityInfoVisibility(Core.Model.Gameplay.Alliances.Cities.AllianceCityBattleInfo allianceCityInfo)
        {
            if (allianceCityInfo == null) return false;

            LocationNote locationNote = AppModel.LocationNotes[allianceCityInfo.CityId];
            if (locationNote == null || locationNote.CityInfo == null) return false;

            return allianceCityInfo.Downgraded;
        }

        /// <summary>
        /// Skips the write when the message is already read or the app is inactive; the edit guard
        /// is disposed by using once the mark is done.
        /// </summary>
        private static void MarkAsRead(Message message)
        {
            if (message.Header.IsRead) return;
            if (!AppModel.IsActive) return;
            using (UserEditGuard user = AppModel.EditUser())
            {
                user.Messages.MarkMessageAsRead(message.Header.Id);
            }
        }

        /// <summary>
        /// Returns true when the form should open normally. In the ShowAnimatedBattleAlways group,
        /// a state asking for the battle opens the animation instead and returns false; the form is
        /// re-queued when the animation closes. If the report cannot be shown as a battle, it
        /// returns true.
        /// </summary>
        public static bool ValidateOpend(State state)
        {
            if (state == null || !state.ShowBattle) return true;

            bool battleIsOpend = AppModel.AbTest.IsUserInGroup(AbTestGroupId.ShowAnimatedBattleAlways);
            if (battleIsOpend)
            {
                // Cleared before anything opens, so the same state cannot trigger the animation
                // again.
                state.ShowBattle = false;
                Message report;
                using (UserReadGuard user = AppModel.ReadUserOrUseCurrent())
                {
                    // The message id is cast to int for this lookup.
                    report = user.Messages.Repository.GetMessage((int) state.MessageId);
                }

                if (report != null && report.HasBattleResultData &&
                    BattleResultHelper.BattleCanBeShown(report.Body.BattleResult))
                {
                    AppViewModel<MainSceneManager>.Impl.OpenBattle(report.Header.Id, () => OnCloseAnimation(report.Header.Id));
                }
                else
                {
                    battleIsOpend = false;
                }
            }

            return !battleIsOpend;
        }


        /// <summary>
        /// Picks one note by precedence: user note, then location note, then raid location; with
        /// none of them, it falls back to SetMorgana.
        /// </summary>
        public static void UpdateNote(NoteContext noteContext, AdvisersReportHelper.Notes notes)
        {
            if (notes.UserNote != null)
            {
                noteContext.Set(notes.UserNote);
            }
            else if (notes.LocationNote != null)
            {
                noteContext.Set(notes.LocationNote);
            }
            else if (notes.RaidLocation != null)
            {
                noteContext.Set(notes.RaidLocation);
            }
            else
            {
                noteContext.SetMorgana();
            }
        }

        /// <summary>
        /// Queues the battle result form for the given message unless one is already queued, so
        /// repeated closes do not stack duplicate forms.
        /// </summary>
        private static void OnCloseAnimation(long id)
        {
            if (!AutoFirstOpenContext.IsContains(FormType.BattleResultForm))
                AutoFirstOpenContext.QueryQueue.Enqueue(
                    new AutoOpenFormQuery(FormType.BattleResultForm, 0,
                                          new State { MessageId = id }));
        }

        /// <summary>
        /// Decides whether a "send more troops" action is offered and its text. Each branch
        /// compares with AppModel.UserId, not with the report's RefUserId.
        /// </summary>
        [SuppressMessage("ReSharper", "MergeIntoPattern")]
        private void UpdateAdditionalTroopsRequirement(UserReadGuard user, BattleResult br)
        {
            // The viewer's own intelligence mission offers troops unless the sector is an expired
            // dynamic mine. The text is additional troops after a failure, occupation for a mine
            // after success, and attack otherwise.
            if (br.AttackerUserId == AppModel.UserId && br.AttackerTroopsOrder == TroopsOrderId.Intelligence)
            {
                NeedAdditionalTroops.Set(!_isDynamicMine || !_isDynamicMineExpired);

                AdditionalTroopsText.SetLocalizedValue(
                    !br.AttackerWon
                        ? "forms-battleResultForm-additionalTroops"
                        : (_isDynamicMine ? "forms-battleResultForm-occupation" 
                        : "forms-battleResultForm-attack"));
                return;
            }

            // Revenge applies to a successful robbery of the current user, as defender or sector
            // owner, outside raid locations.
            bool canTakeRevenge = br.SectorTypeId != MapObjectTypeId.RaidLocation &&
                br.AttackerWon &&
                (br.DefenderUserId == AppModel.UserId || br.SectorUserId == AppModel.UserId) &&
                br.AttackerTroopsOrder == TroopsOrderId.Robbery;
            CanUseAllianceHelp.Set(user.Alliance.Help.IsEnabled && canTakeRevenge);

            if (canTakeRevenge)
            {
                NeedAdditionalTroops.Set(true);

                AdditionalTroopsText.SetLocalizedValue("forms-battleResultForm-revenge");
            }
            else if (br.SectorTypeId == MapObjectTypeId.RaidLocation)
            {
                bool ownerIsAttacker = br.AttackerUserId == AppModel.UserId;
                // The viewer won when "viewer is attacker" equals AttackerWon, the same test used
                // for FirstWin.
                bool ownerIsWinner = ownerIsAttacker == br.AttackerWon;
                if (ownerIsWinner)
                {
                    //USER WIN BATTLE - check if RAID is still available
                    RaidLocation raid =
                        user.Raids[ownerIsAttacker
                                      ? br.DefenderUserId
                                      : br.AttackerUserId];
                    NeedAdditionalTroops.Set(raid != null && !raid.Closed);
                }
                else
                {
                    NeedAdditionalTroops.Set(false);
                }

                if (NeedAdditionalTroops)
                {
                    AdditionalTroopsText.SetLocalizedValue("forms-battleResultForm-additionalTroops");
                }
            }
            else if (br.AttackerUserId == AppModel.UserId && !br.AttackerWon)
            {
                NeedAdditionalTroops.Set(!_isDynamicMine || !_isDynamicMineExpired);
                if (NeedAdditionalTroops)
                {
                    AdditionalTroopsText.SetLocalizedValue("forms-battleResultForm-additionalTroops");
                }
            }
            else
            {
                NeedAdditionalTroops.Set(false);
            }
        }

        /// <summary>
        /// Offers sharing only for a positive, non-intelligence result outside towers and mines,
        /// with the feature on and Facebook connected. It is never offered when both more troops
        /// and the hospital are offered.
        /// </summary>
        private bool GetFacebokSharingStatus(BattleResult br)
        {
            if(NeedAdditionalTroops && CanUseHospital)
                return false;

            return AppModel.Settings.Features.FbSharingEnabled &&
                   AppViewModel.Facebook.IsConnected &&
                   ResultType == ((int)MilitaryReportItemContext.Result.Positive) &&
                   (br.AttackerTroopsOrder != TroopsOrderId.Intelligence) &&
                   !LocationIsTowerOrMiner(br);
        }

        /// <summary>
        /// Only location sectors (negative owner id) are checked; the id is negated to find the
        /// location note.
        /// </summary>
        private bool LocationIsTowerOrMiner(BattleResult br)
        {
            if (br.SectorTypeId == MapObjectTypeId.UserOrLocation && br.SectorUserId < 0)
            {
                LocationNote note = AppModel.LocationNotes[-br.SectorUserId];
                if (note != null)
                {
                    if (note.IsTower || note.IsMine)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Asks for an app review after a positive result: either a raid whose SectorUserId is
        /// above 2, or a non-raid battle the current user attacked.
        /// </summary>
        private void ProcessAppRate(Message message)
        {
            if (message == null || message.Body.BattleResult == null)
                return;

            if (ResultType != (int)MilitaryReportItemContext.Result.Positive)
                return;

            BattleResult br = message.Body.BattleResult;
            if ((br.SectorTypeId == MapObjectTypeId.RaidLocation && br.SectorUserId > 2) ||
                (br.SectorTypeId != MapObjectTypeId.RaidLocation && br.AttackerUserId == AppModel.UserId))
            {
                AppViewModel.Support.TryShowReviewAlert();
            }
        }
        #endregion

        #region UI Callbacks

        /// <summary>
        /// Opens the battle animation for the current message; when it closes, the battle result
        /// form is queued again.
        /// </summary>
        public void ShowBattle()
        {
            AppViewModel<MainSceneManager>.Impl.OpenBattle(CurrentState.MessageId, OnCloseBattleAnimation);
        }

        private void OnCloseBattleAnimation()
        {
            OnCloseAnimation(CurrentState.MessageId);
        }

        public void GoToHospitalCallback()
        {
            AppViewModel.Forms.Open(FormType.HospitalForm);
        }

        /// <summary>
        /// Sends troops at the opponent of the current report. It first checks that the user is on
        /// the map, then reads the report and finds the target as a raid, a location or a user. The
        /// chosen target then decides the order and which form opens.
        /// </summary>
        public void AdditionalTroopsCallback()
        {
            using (UserReadGuard user = AppModel.ReadUserOrUseCurrent())
            {
                if (!TroopsHelpers.TroopsSendingHelper.IfUserOnMap(user))
                {
                    return;
                }
            }

            Message message;
            BattleResult br;
            RaidLocation raidLocation = null;
            LocationNote locationNote = null;
            UserNote userNote = null;

            using (UserReadGuard user = AppModel.ReadUser())
            {
                message = user.Messages.Repository.Messages.FirstOrDefault(m => m.Header.Id == CurrentState.MessageId);
                if (message == null || message.Body.BattleResult == null) return;

                br = message.Body.BattleResult;

                // The opponent is whichever side is not the current user. Example: attacker 5 and
                // user 7 give 5; attacker 7 gives the defender's id.
                var oponentId = br.AttackerUserId != user.Id ? br.AttackerUserId : br.DefenderUserId;

                if (br.SectorTypeId == MapObjectTypeId.RaidLocation)
                {
                    raidLocation = user.Raids.Locations.FirstOrDefault(l => l.Id == oponentId);
                }
                else if (br.SectorTypeId == MapObjectTypeId.UserOrLocation && br.SectorUserId < 0)
                {
                    locationNote = AppModel.LocationNotes[-br.SectorUserId];
                }
                else
                {
                    userNote = AppModel.UserNotes[oponentId];
                }
            }

            var data = new TroopsSendingContext.State
                       {
                           FilterSettings = new TroopsHelpers.TroopsFilterHelper.FilterSettings
                                            { OwnerId = AppModel.UserId },
                           Filter =
                               new TroopsHelpers.TroopsFilterHelper.Filter
                               { CategoryFilter = TroopsHelpers.TroopsFilterCategories.ThisUserAll }
                       };

            if (raidLocation != null)
            {
                data.FilterSettings.MapObjTypeId = MapObjectTypeId.RaidLocation;
                data.FilterSettings.TargetId = raidLocation.Id;
                // A raid of any non-default kind is sent reinforcements. The default kind is
                // robbed.
                data.OrderId = raidLocation.KindId != default(RaidLocationKindId)
                                   ? TroopsOrderId.Reinforcement
                                   : TroopsOrderId.Robbery;
            }
            else if (locationNote != null)
            {
                data.FilterSettings.MapObjTypeId = MapObjectTypeId.UserOrLocation;
                // The location id is negated back into the map's sector id. Example: location 42
                // becomes target -42.
                data.FilterSettings.TargetId = -locationNote.Id;

                // Repeats an attack. Otherwise a city gets an attack, a failed intelligence
                // mission is retried, and anything else becomes an occupation.
                if(br.AttackerTroopsOrder == TroopsOrderId.Attack)
                {
                    data.OrderId = TroopsOrderId.Attack;
                }
                else
                {
                    if (br.AllianceCityInfo != null)
                    {
                        data.OrderId = TroopsOrderId.Attack;
                    }
                    else
                    {
                        data.OrderId = br.AttackerTroopsOrder == TroopsOrderId.Intelligence && !br.AttackerWon
                                           ? TroopsOrderId.Intelligence
                                           : TroopsOrderId.Occupation;
                    }
                    // An occupation of a dynamic mine passes the mine info to the sending form.
                    if (data.OrderId == TroopsOrderId.Occupation && _isDynamicMine)
                        data.MineInfo = new DynamicMineInfo(new UserRef<Location>(), locationNote,
                                                            TroopsSendingContext.FormStates.FirstState);
                }
            }
            else if (userNote != null)
            {
                bool intelligentMissionFailed = br != null &&
                                                (br.AttackerUserId == AppModel.UserId &&
                                                 br.AttackerTroopsOrder == TroopsOrderId.Intelligence && !br.AttackerWon);

                data.FilterSettings.MapObjTypeId = MapObjectTypeId.UserOrLocation;
                data.FilterSettings.TargetId = userNote.Id;
                data.OrderId = intelligentMissionFailed
                                   ? TroopsOrderId.Intelligence
                                   : TroopsOrderId.Robbery;

                // The robbery helper opens what is needed itself, so the generic form open below
                // is skipped.
                TroopsHelpers.TroopsSendingHelper.CheckAndOpenRobbery(userNote, data);
                return;
            }
            else
            {
                // With no raid, location or user to target, nothing opens.
                return;
            }
            AppViewModel.Forms.Open(FormType.TroopsSendingForm, data);
        }

        /// <summary>
        /// Only positive results can be shared. The message is read again by id, and raid or
        /// location sectors use the location story type instead of the plain battle win.
        /// </summary>
        public void Share()
        {
            if (ResultType != (int)MilitaryReportItemContext.Result.Positive)
                return;

            BattleResult br;
            using (UserReadGuard user = AppModel.ReadUser())
            {
                Message message = user.Messages.Repository.Messages
                    .FirstOrDefault(m => m.Header.Id == CurrentState.MessageId);
                if (message == null || message.Body.BattleResult == null)
                    return;

                br = message.Body.BattleResult;
            }

            IShareAction action;
            if (br.SectorTypeId == MapObjectTypeId.RaidLocation ||
                (br.SectorTypeId == MapObjectTypeId.UserOrLocation && br.SectorUserId < 0))
            {
                action = ShareActionBuilder.Build(ShareActionBuilder.OGStoryType.WinBattleOnLocation);
            }
            else
            {
                action = ShareActionBuilder.Build(ShareActionBuilder.OGStoryType.WinBattle);
            }

            AppViewModel.Facebook.Share(action);
        }

        /// <summary>
        /// Asks the alliance for help against the attacker recorded by SetBattleResult; without
        /// one, nothing happens.
        /// </summary>
        public void CreateAllianceHelpRequest()
        {
            if (AttackerUserId == null) return;
            FormsHelper.OnCallAllianceHelp(AttackerUserId, AllianceHelpRequestTypeId.AttackSector);
        }

        #endregion
    }
}
