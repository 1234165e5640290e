/*
 * Turns game mail messages into the texts, figures and note links shown as adviser reports.
 * GetReportText switches on the message type. Battle results go through GetBattleMessage, which
 * sets role flags for the perspective user and hands off to a role-specific builder. That user is
 * the header's RefUserId when present, otherwise AppModel.UserId. Each builder picks a
 * localization key by troop order and outcome and fills it with names taken from AppModel's user,
 * location and alliance notes. GetNotes, GetAttackerNotes and GetDefenderNotes choose which note a
 * report links to; most lookups treat a negative id as the location note stored under its negated
 * value. GetMilitaryDetails turns troop losses or arriving troops into power totals, and the class
 * keeps no state of its own.
 */
using System;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Achievements;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.ExternalSlots;
using Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Messages.Data;
using Assets.Core.Model.Gameplay.Raids.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;
using Assets.Core.ViewModel.Common.Misc;


namespace Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems
{
    public static class AdvisersReportsHelper
    {
        /// <summary>
        /// Result of the note pickers below: each picker fills at most one field and leaves the
        /// rest null, so a caller can test which kind of target the report points at.
        /// </summary>
        public struct Notes
        {
            public UserNote UserNote;
            public RaidLocation RaidLocation;
            public LocationNote LocationNote;
            public BattleResultExternalSlotNote BattleResultExternalSlotNote;

            /// <summary>
            /// True when no note was resolved at all. Examples are GetNotes on a message whose user
            /// ids are all null, or GetAttackerNotes for a negative attacker whose location is
            /// neither a mine nor a city.
            /// </summary>
            public bool IsMorgana
            {
                get { return UserNote == null && RaidLocation == null && LocationNote == null && BattleResultExternalSlotNote == null; }
            }
        }

        /// <summary>
        /// Target of a battle at an external slot. It holds the slot result from the battle plus
        /// OwnerId, which both GetNotes and GetDefenderNotes set to the battle's DefenderUserId.
        /// </summary>
        public class BattleResultExternalSlotNote
        {
            public ExternalSlotResult ExternalSlotResult;
            public long OwnerId;
        }

        /// <summary>
        /// Figures for the military report row. State picks win, lose or reinforcement. LeftValue
        /// carries the perspective user's own losses, and RightValue the opponent's losses or the
        /// power of arriving troops, both already formatted with sign and spacing.
        /// </summary>
        public class MilitaryDetails
        {
            public MilitaryReportItemContext.States State;
            public string LeftValue;
            public string RightValue;
        }
        #region Military
        /// <summary>
        /// The state is chosen first from the message type. Novice-protection messages return fixed
        /// zero figures straight away. Every other path fills the two strings either from the
        /// arriving troops or from the battle's loss tables.
        /// </summary>
        public static AdvisersReportsHelper.MilitaryDetails GetMilitaryDetails(UserReadGuard user, Message message)
        {
            MilitaryReportItemContext.States state;
            // BattleResult messages win or lose according to GetWonState. Every type not listed,
            // reinforcement arrivals included, is treated as a reinforcement.
            switch (message.Body.TypeId)
            {
                case MessageTypeId.BattleResult:
                    state = GetWonState(message) ? MilitaryReportItemContext.States.Win : MilitaryReportItemContext.States.Lose;
                    break;
                case MessageTypeId.UserUnderNoviceProtection:
                    state = MilitaryReportItemContext.States.Lose;
                    // Returned before BattleResult is read, so a novice-protection message needs
                    // no battle data here; both sides show " 0".
                    return new AdvisersReportsHelper.MilitaryDetails()
                    {
                        State = state,
                        RightValue = " 0",
                        LeftValue = " 0"
                    };
                default:
                    state = MilitaryReportItemContext.States.Reinforcement;
                    break;
            }
            string playerDetails = string.Empty;
            string opponentDetails;
            // Arriving troops are shown as a plus-prefixed power total on the right, and the left
            // stays empty. A reinforcement-state message without troops falls through to the
            // battle branch and reads BattleResult instead.
            if (state == MilitaryReportItemContext.States.Reinforcement && message.Body.Troops != null)
            {   
                opponentDetails = string.Format("+{0}", user.Troops.GetTroopsPower(message.Body.Troops.CountByType));
            }
            else
            {
                BattleResult rb = message.Body.BattleResult;
                TroopsKindId winnerKind, loserKind;
                // The kinds decide which per-unit power is summed. In a reconnaissance battle both
                // sides count recon power. Otherwise the user's own losses (winnerKind) count
                // offensive power when the user attacked and defensive power when not, and the
                // opponent's losses (loserKind) count the opposite.
                if (rb.AttackerTroopsOrder == TroopsOrderId.Intelligence)
                {
                    loserKind = winnerKind = TroopsKindId.Recon;
                }
                else
                {
                    bool isUserAttacker = rb.AttackerUserId == user.Id;
                    winnerKind = isUserAttacker ? TroopsKindId.Offensive : TroopsKindId.Defensive;
                    loserKind = isUserAttacker ? TroopsKindId.Defensive : TroopsKindId.Offensive;
                }
                bool isUserAtacker = rb.AttackerUserId == user.Id;

                // Bonus parameters apply only to the user's own side. As attacker, the user gets
                // attack and recon parameters for the battle's order and sector; as defender,
                // defence parameters for a reinforcement order. The other slots stay
                // default-constructed TroopsPowerParams.
                var winAttackParams = isUserAtacker
                    ? TroopsParametersHelper.GetAttackPowerParams(user, rb.AttackerTroopsOrder, rb.SectorUserId)
                    : new TroopsPowerParams();

                var winReconParams = isUserAtacker
                    ? TroopsParametersHelper.GetReconPowerParams(user, rb.AttackerTroopsOrder, rb.SectorUserId)
                    : new TroopsPowerParams();

                var loseDefenceParams = isUserAtacker
                    ? new TroopsPowerParams()
                    : TroopsParametersHelper.GetDefencePowerParams(user, TroopsOrderId.Reinforcement, rb.SectorUserId);
                  
                // Opponent losses use pure power without bonuses, while the user's own losses
                // include the bonus parameters above, so the two sides are not computed on the
                // same basis.
                opponentDetails = GetPureLossesTroopsStringValue(user, rb.OpponentTroopsLosses, loserKind);
                playerDetails = GetLossesTroopsStringValueWithBonuses(user, rb.TroopsLosses, winnerKind, winAttackParams, loseDefenceParams, winReconParams);
            }
            return new AdvisersReportsHelper.MilitaryDetails()
            {
                State = state,
                RightValue = opponentDetails,
                LeftValue = playerDetails,
            };
        }
#endregion

        /// <summary>
        /// Returns a localized one-line text for a message. Message types without a case, and cases
        /// whose conditions do not match, return an empty string; a null message raises
        /// NullReferenceException.
        /// </summary>
        public static string GetReportText(Message message)
        {
            if (message == null)
                throw new NullReferenceException("Message is null");

            var reportText = string.Empty;
            switch (message.Body.TypeId)
            {
                case MessageTypeId.ReinforcmentArrived:
                    // Three perspectives decide the text. A header RefUserId means the report is
                    // seen through that user, and the text depends on whether that user sent or
                    // received the help. An external building target gets its text only when the
                    // current user received the troops. Otherwise the current user's own sending
                    // or receiving decides.
                    if (message.Header.RefUserId.HasValue)
                    {
                        if (message.Body.UserIdFrom == message.Header.RefUserId)
                            // помощь пришла
                            reportText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo3", GetAllyName(message), GetSectorPrefix(message), GetUserName(message));

                        else if (message.Body.UserIdTo == message.Header.RefUserId)
                            // я привел помощь
                            reportText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo4", GetUserName(message), GetAllyName(message));
                    }
                    else if (message.Body.ExternalBuildingInfo != null)
                    {
                        if (message.Body.UserIdTo == AppModel.UserId)
                            reportText = Localizer.Instance.Localize("tools-adviserReports-reinforcementArrivedToAnnex",
                                                                     GetUserName(message),
                                                                     GetExternalBuildingName(message.Body.ExternalBuildingInfo.BuildingTypeId));
                    }
                    else
                    {
                        if (message.Body.UserIdFrom == AppModel.UserId)
                            reportText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo1", GetSectorPrefix(message), GetUserName(message));

                        else if (message.Body.UserIdTo == AppModel.UserId)
                            reportText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo2", GetUserName(message));
                    }
                    break;
                case MessageTypeId.TroopsSentBack:
                    reportText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo5", GetUserName(message));
                    break;
                case MessageTypeId.BattleResult:
                    // Battle texts depend on the reader's role and are built by GetBattleMessage.
                    reportText = GetBattleMessage(message);
                    break;
                case MessageTypeId.ExternalBuildingIsBroken:
                    reportText = Localizer.Instance.Localize("tools-adviserReports-targetAnnexBrokenBeforeYou");
                    break;
                case MessageTypeId.ExternalSlotTargetHasMoved:
                    reportText = Localizer.Instance.Localize("tools-adviserReports-targetAnnexWasMoved");
                    break;
                case MessageTypeId.TechnologyResearched:
                    reportText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo13", GetTechName(message));
                    break;
                case MessageTypeId.DrawingPartResearched:
                    // Drawing-part texts name both the technology and the one-based part number.
                    reportText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo17", GetTechName(message), GetTechPartName(message));
                    break;
                case MessageTypeId.DynamicMineResourcesArrived:
                    reportText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo-dynamicMine");
                    break;
                case MessageTypeId.DynamicMineTargetMineCantBeAttacked:
                    reportText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo-dynamicMineExpired");
                    break;
                case MessageTypeId.RaidLocationAdded:
                    reportText = GetNewRaidLocationMessage(message);
                    break;
                case MessageTypeId.AllianceCityUnitsMoveBack:
                    reportText = Localizer.Instance.Localize("tools-adviserReports-messageInfo-allianceCityUnitsMoveBack");
                    break;
                case MessageTypeId.AllianceCityDeleted:
                    reportText = Localizer.Instance.Localize("tools-adviserReports-messageInfo-allianceCityDeleted");
                    break;
                case MessageTypeId.AllianceInvited:
                    reportText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo18", GetUserName(message), GetAllianceName(message));
                    break;
                case MessageTypeId.AllianceRequestAccepted:
                    reportText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo19", GetUserName(message), GetAllianceName(message));
                    break;
                case MessageTypeId.AllianceMemberAdded:
                    // This key is localized without arguments, and the user name is inserted
                    // afterwards with string.Format, so its translated template must carry a {0}
                    // placeholder.
                    reportText = string.Format(Localizer.Instance.Localize("tools-adviserReports-MessageInfo25"), GetUserName(message));
                    break;
                case MessageTypeId.AllianceRequestDeclined:
                    reportText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo20", GetUserName(message), GetAllianceName(message));
                    break;
                case MessageTypeId.AllianceAchievementCompleted:
                    reportText = Localizer.Instance.Localize("tools-adviserReports-AllianceAchievementCompleted",
                        GetAllianceAchievementName(message), GetAllianceAchievementLevel(message));
                    break;
                case MessageTypeId.ResourcesArrived:
                    // Applies only when the current user is the recipient and the sender is known.
                    // A negative sender is a location read under its negated id: it picks
                    // MessageInfo6 when that note has MineInfo, and MessageInfo23 when the note or
                    // its MineInfo is missing. A non-negative sender gets MessageInfo7 with its
                    // name. Any other case uses MessageInfo8 with the counterpart's name.
                    if (message.Body.UserIdTo.HasValue
                        && message.Body.UserIdFrom.HasValue
                        && message.Body.UserIdTo == AppModel.UserId)
                    {
                        if (message.Body.UserIdFrom.Value < 0)
                        {
                            LocationNote note = AppModel.LocationNotes[-message.Body.UserIdFrom.Value];
                            reportText = Localizer.Instance.Localize(note == null || note.MineInfo == null ? "tools-adviserReports-MessageInfo23" : "tools-adviserReports-MessageInfo6");
                        }
                        else reportText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo7", GetUserName(message));
                    }
                    else reportText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo8", GetUserName(message));
                    break;
                case MessageTypeId.UserUnderNoviceProtection:
                    // Without a battle result this type yields an empty text, unlike
                    // GetMilitaryDetails, which shows fixed zeros for it.
                    if (message.Body.BattleResult != null)
                        reportText = GetBattleMessage(message);
                    break;
                case MessageTypeId.AllianceRemoved:
                    reportText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo21", GetUserName(message), GetAllianceName(message));
                    break;
                case MessageTypeId.AllianceMemberDeleted:
                    reportText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo26", GetUserName(message));
                    break;
                case MessageTypeId.AllianceRankChanged:
                    reportText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo22", GetUserName(message), GetAllianceName(message), GetAllianceRank(message));
                    break;
                case MessageTypeId.AllianceMemberRankChanged:
                    reportText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo27", GetUserName(message), GetAllianceRank(message));
                    break;
                case MessageTypeId.TeleportationFailed:
                    // Teleport texts format map positions through LocationsHelper; the success
                    // text passes the destination first and the origin second.
                    reportText = Localizer.Instance.Localize("tools-adviserReports-teleportationFailed", LocationsHelper.GetMapPosString(message.Body.ToMapPos));
                    break;
                case MessageTypeId.TeleportationSucceeded:
                    reportText = Localizer.Instance.Localize("tools-adviserReports-teleportationSucceeded", LocationsHelper.GetMapPosString(message.Body.ToMapPos), LocationsHelper.GetMapPosString(message.Body.FromMapPos));
                    break;
                case MessageTypeId.TeleportationTargetHasMoved:
                    reportText = Localizer.Instance.Localize("tools-adviserReports-teleportationTargetHasMoved", LocationsHelper.GetMapPosString(message.Body.ToMapPos));
                    break;
                case MessageTypeId.TeleportationTargetIsInactive:
                    reportText = Localizer.Instance.Localize("tools-adviserReports-teleportationTargetIsInactive");
                    break;
                default:
                    break;
            }
            // удаляем двойные пробелы
            for (; reportText.IndexOf("  ") > 0; reportText = reportText.Replace("  ", " ")) { }
            return reportText;
        }


        /// <summary>
        /// True for a robbery against a user sector with a positive id, or for any robbery reported
        /// as novice protection, whatever its sector. A null battle result counts as not a robbery.
        /// </summary>
        public static bool IsRobbery(BattleResult br, MessageTypeId msgTypeId)
        {
            if (br == null)
                return false;
            return (br.SectorTypeId == MapObjectTypeId.User && br.SectorUserId > 0 &&
                    br.AttackerTroopsOrder == TroopsOrderId.Robbery)
                   || (
                       msgTypeId == MessageTypeId.UserUnderNoviceProtection &&
                       br.AttackerTroopsOrder == TroopsOrderId.Robbery
                       );
        }

        /// <summary>
        /// True when the battle carries an IntelligenceResult or was ordered as intelligence; a
        /// null battle result gives false.
        /// </summary>
        public static bool IsIntelligence(BattleResult br, MessageTypeId msgTypeId)
        {
            if (br == null)
                return false;
            return (br.IntelligenceResult != null || br.AttackerTroopsOrder == TroopsOrderId.Intelligence) ||
                   (
                       msgTypeId == MessageTypeId.UserUnderNoviceProtection &&
                       br.AttackerTroopsOrder == TroopsOrderId.Intelligence
                       );
        }

        /// <summary>
        /// Unlike IsRobbery this accepts a sector id of zero. It rejects battles at external slots
        /// even when they are on user sectors.
        /// </summary>
        public static bool IsUserSector(BattleResult br)
        {
            if (br == null)
                return false;
            return br.SectorTypeId == MapObjectTypeId.User && br.SectorUserId >= 0 && br.ExternalSlotResult == null;
        }

        /// <summary>
        /// Both mine checks go through GetLocationNote. They are false for anything but a user-type
        /// sector with a negative id, and also when no note is stored for it.
        /// </summary>
        public static bool IsMineLocation(BattleResult br)
        {
            LocationNote location = GetLocationNote(br);
            return location != null && location.IsMine;
        }

        public static bool IsDynamicMineLocation(BattleResult br)
        {
            LocationNote location = GetLocationNote(br);
            return location != null && location.IsDynamicMine;
        }

        public static bool IsRaidLocation(BattleResult br)
        {
            if (br == null)
                return false;
            return br.SectorTypeId == MapObjectTypeId.RaidLocation;
        }

        /// <summary>
        /// Repeats GetLocationNote's filter inline. For example, SectorUserId -42 on a user-type
        /// sector reads LocationNotes[42] and tests IsTower, while non-negative ids give false.
        /// </summary>
        public static bool IsTowerLocation(BattleResult br)
        {
            if (br == null)
                return false;
            if (br.SectorTypeId != MapObjectTypeId.User || br.SectorUserId >= 0)
                return false;

            LocationNote location = AppModel.LocationNotes[-br.SectorUserId];
            return location != null && location.IsTower;
        }

        public static bool IsClanCity(BattleResult br)
        {
            return br != null && br.AllianceCityInfo != null;
        }

        public static bool IsExternalBuildings(BattleResult br)
        {
            return br != null && br.ExternalSlotResult != null;
        }

        /// <summary>
        /// The win is judged for the perspective user, who is on the attacking side when they are
        /// the attacker or a listed supporter. Example: a supporter with AttackerWon false gets
        /// false, and a user on neither side with AttackerWon false gets true. Null Supporters
        /// count as none; a null message or battle result throws NullReferenceException.
        /// </summary>
        public static bool GetWonState(Message message)
        {
            if (message == null)
                throw new NullReferenceException("Message is null");

            BattleResult battleResult = message.Body.BattleResult;
            if (battleResult == null)
                throw new NullReferenceException("BattleResul must be not null");

            bool isAttacker;
            bool isUserSupport;

            long userId = message.Header.RefUserId == null ? AppModel.UserId : message.Header.RefUserId.Value;
            isAttacker = userId == battleResult.AttackerUserId;
            // Supporter membership is by UserId match only.
            isUserSupport = battleResult.Supporters != null && battleResult.Supporters.Any(s => s.UserId == userId);
            return ((isAttacker || isUserSupport) && battleResult.AttackerWon) ||
                   (!isAttacker && !isUserSupport && !battleResult.AttackerWon);
        }

        /// <summary>
        /// Non-battle messages resolve one id from the message fields and map it to a location note
        /// (negative id) or a user note. Battle messages choose between raid location, alliance
        /// city, external slot, and sector or attacker, based on the perspective user's role.
        /// </summary>
        public static Notes GetNotes(Message message)
        {
            if (message == null)
                throw new NullReferenceException("Message is null");

            Notes notes = new Notes();

            if (message.Body.TypeId != MessageTypeId.BattleResult)
            {
                long? userId = null;
                // With a header RefUserId, the linked id is whichever of sender or recipient
                // equals it. Without one, troops sent back from a negative sender link to the
                // recipient, and otherwise the current user's counterpart is taken. A dynamic-mine
                // expiry message links to its sender.
                if (message.Header.RefUserId != null)
                {
                    if (message.Body.UserIdFrom == message.Header.RefUserId)
                        userId = message.Body.UserIdFrom;
                    else if (message.Body.UserIdTo == message.Header.RefUserId)
                        userId = message.Body.UserIdTo;
                }
                else
                {
                    // Даже если к трупам отзывают войска, то они отзываются в лучшем случае к
                    // землям или бастионам и прилетают в аккаунт. Передвигать трупы мы не можем,
                    // Поэтому тут всегда должен фигурировать UserIdTo и мы переходим к точке
                    // отзыва войск, а не прилета
                    if (message.Body.TypeId == MessageTypeId.TroopsSentBack && message.Body.UserIdFrom < 0)
                        userId = message.Body.UserIdTo;
                    else if (message.Body.UserIdFrom == AppModel.UserId)
                        userId = message.Body.UserIdTo;
                    else if (message.Body.UserIdTo == AppModel.UserId ||
                        message.Body.TypeId == MessageTypeId.DynamicMineTargetMineCantBeAttacked)
                        userId = message.Body.UserIdFrom;

                    // City upgrade or downgrade achievements override the id chosen above. The
                    // matching location note is linked through its negated id, so the branch below
                    // reads it back from LocationNotes under note.Id.
                    if (message.Body.TypeId == MessageTypeId.AllianceAchievementCompleted &&
                        message.Body.AllianceAchievementTypeId != null)
                    {
                        if (message.Body.AllianceAchievementTypeId.Value == AllianceAchievementTypeId.CityDowngraded
                            || message.Body.AllianceAchievementTypeId.Value == AllianceAchievementTypeId.CityUpgraded)
                        {
                            // Only notes whose occupant alliance equals the message's AllianceId
                            // match; with AllianceId null nothing matches and the earlier id is
                            // kept.
                            var note = AppModel.LocationNotes.Get(ln => ln.OccupantAllianceId != null &&
                                                                     message.Body.AllianceId != null &&
                                                                     ln.OccupantAllianceId.Value == message.Body.AllianceId.Value).FirstOrDefault();
                            if (note != null)
                                userId = -note.Id;
                        }
                    }
                    
                    // Fallbacks run in order: ChangedUserId while the id is still unresolved, then
                    // the recipient for both branches. If even that is null, the empty Notes is
                    // returned and IsMorgana is true.
                    if (userId == null && message.Body.ChangedUserId != null)
                        userId = message.Body.ChangedUserId;
                }

                userId = userId == null ? message.Body.UserIdTo : userId;
                if (userId == null)
                    return notes;

                // Negative ids are locations: -7 reads LocationNotes[7]. Zero and positive ids
                // read UserNotes.
                if (userId != null && userId.Value < 0)
                    notes.LocationNote = AppModel.LocationNotes[-userId.Value];
                else
                    notes.UserNote = AppModel.UserNotes[userId.Value];
            }
            else
            {
                // A battle seen through another user always links to that user's note, whatever
                // kind of battle it was.
                if (message.Header.RefUserId != null)
                {
                    notes.UserNote = AppModel.UserNotes[message.Header.RefUserId.Value];
                    return notes;
                }
                var br = message.Body.BattleResult;
                // RefUserId is null from here on, so the perspective is the current user. The
                // flags compare the sector with the defender: equal means the defender fought on
                // their own sector, different means the sector id belongs to someone else.
                var isUserAttacker = (message.Header.RefUserId ?? AppModel.UserId) == br.AttackerUserId;
                var isAttackedUserBase = isUserAttacker && br.SectorUserId == br.DefenderUserId;
                var isUserAttackedSector = isUserAttacker && br.SectorUserId != br.DefenderUserId;
                var isUserDefendedSector = !isUserAttacker && br.SectorUserId != br.DefenderUserId;

                // For raids the linked location is the other party: the defender when the user
                // attacked, the attacker otherwise. The read guard is disposed before the method
                // goes on.
                if (br.SectorTypeId == MapObjectTypeId.RaidLocation && message.Header.RefUserId == null)
                {
                    using (var user = AppModel.ReadUserOrUseCurrent())
                    {
                        notes.RaidLocation =
                            user.Raids.Locations.FirstOrDefault(
                                location => 
                                    location.Id == (!isUserAttacker ? br.AttackerUserId : br.DefenderUserId));
                    }
                }
                else if (br.AllianceCityInfo != null)
                {
                    // Alliance city notes are looked up by CityId directly, not through a negated
                    // id.
                    notes.LocationNote = AppModel.LocationNotes[br.AllianceCityInfo.CityId];
                }
                else if (br.ExternalSlotResult != null && isUserAttacker == true)
                {
                    notes.BattleResultExternalSlotNote = new BattleResultExternalSlotNote()
                    {
                        ExternalSlotResult = br.ExternalSlotResult,
                        OwnerId = br.DefenderUserId
                    };
                }
                else
                {
                    // The attacker is linked only when the user defended a sector whose id equals
                    // the defender's, so that none of the three flags holds; every other role
                    // links the sector. Example: the user attacked defender 10 at sector 10, so
                    // isAttackedUserBase holds and sector 10 is linked. A negative result again
                    // selects a location note.
                    long userId = !isUserAttackedSector && !isUserDefendedSector && !isAttackedUserBase
                                      ? message.Body.BattleResult.AttackerUserId
                                      : message.Body.BattleResult.SectorUserId;

                    if (userId < 0)
                        notes.LocationNote = AppModel.LocationNotes[-userId];
                    else
                        notes.UserNote = AppModel.UserNotes[userId];
                }
            }
            return notes;
        }

        /// <summary>
        /// Returns UserNotes[targetId] as the only field set.
        /// </summary>
        public static Notes GetNotes(UserReadGuard user, long targetId)
        {
            var userNote = AppModel.UserNotes[targetId];
            return new Notes {UserNote = userNote};
        }

        /// <summary>
        /// Picks the note for the attacking side. A negative attacker id is a location, linked only
        /// when it is a mine or a city. In a raid, the user's own note is linked unless the raid
        /// location at the sector is defensive or missing. Otherwise the attacker's user note is
        /// used.
        /// </summary>
        public static Notes GetAttackerNotes(UserReadGuard user, Message message)
        {
            if (message == null)
                throw new NullReferenceException("Message is null");

            BattleResult br = message.Body.BattleResult;
            if (br == null)
                throw new NullReferenceException("BattleResul must be not null");

            Notes notes = new Notes();
            if (br.AttackerUserId < 0)
            {
                LocationNote ln = AppModel.LocationNotes[-br.AttackerUserId];
                if (ln != null)
                    if (ln.MineInfo != null || ln.IsCity)
                        notes.LocationNote = ln;
            }
            else if (br.SectorTypeId == MapObjectTypeId.RaidLocation)
            {
                var raidLocation =
                    user.Raids.Locations.FirstOrDefault(l => l.Id == br.SectorUserId);
                if (raidLocation != null && raidLocation.Type.KindId != RaidLocationKindId.Defensive)
                    notes.UserNote = AppModel.UserNotes[user.Id];
            }
            else
            {
                notes.UserNote = AppModel.UserNotes[br.AttackerUserId];
            }
            return notes;
        }

        /// <summary>
        /// Picks the note for the defending side, mirroring GetAttackerNotes. In raids, only a
        /// defensive raid location links the user's own note. A negative defender that is neither a
        /// mine nor a city falls back to the owner of the defender's alliance.
        /// </summary>
        public static Notes GetDefenderNotes(UserReadGuard user, Message message)
        {
            if (message == null)
                throw new NullReferenceException("Message is null");

            BattleResult br = message.Body.BattleResult;
            if (br == null)
                throw new NullReferenceException("BattleResul must be not null");

            Notes notes = new Notes();

            // Same perspective rule as GetWonState: RefUserId when present, otherwise the current
            // user.
            long userId = message.Header.RefUserId == null ? AppModel.UserId : message.Header.RefUserId.Value;
            // Set when the user leads an alliance, the order was attack or intelligence, and the
            // defender is not the user's own alliance city. It keeps such battles out of the first
            // branch below.
            bool isClanLeadAndClanCityAttacker = user.Alliance.HasAlliance && user.Alliance.IsAllianceLead &&
                                        ((message.Body.BattleResult != null && (
                                                                                   message.Body.BattleResult.AttackerTroopsOrder ==
                                                                                   TroopsOrderId.Attack ||
                                                                                   message.Body.BattleResult.
                                                                                       AttackerTroopsOrder ==
                                                                                   TroopsOrderId.Intelligence)) && !(user.Alliance.City != null && user.Alliance.City.Id != null && br.DefenderUserId == user.Alliance.City.Id.Value));

            // When the perspective user is not the sector, defender or attacker, outside raids and
            // the case above, their own note is linked.
            if (br.SectorTypeId != MapObjectTypeId.RaidLocation && br.SectorUserId != userId && br.DefenderUserId != userId && br.AttackerUserId != userId && !isClanLeadAndClanCityAttacker)
            {
                notes.UserNote = AppModel.UserNotes[userId];
            }
            else if (br.DefenderUserId < 0)
            {
                // A mine or city location returns at once. Otherwise the alliance owner's note is
                // tried, and with no alliance or no alliance note the result stays empty.
                LocationNote ln = AppModel.LocationNotes[-br.DefenderUserId];
                if (ln != null)
                    if (ln.MineInfo != null || ln.IsCity)
                    {
                        notes.LocationNote = ln;
                        return notes;
                    }
                if (br.DefenderAllianceId != null)
                {
                    // The alliance note's OwnerUserId is the user whose note gets linked.
                    AllianceNote an = AppModel.AllianceNotes[br.DefenderAllianceId.Value];
                    if (an != null)
                        notes.UserNote = AppModel.UserNotes[an.OwnerUserId];
                }
            }
            else if (br.SectorTypeId == MapObjectTypeId.RaidLocation)
            {
                var raidLocation =
                    user.Raids.Locations.FirstOrDefault(l => l.Id == br.SectorUserId);
                if (raidLocation != null && raidLocation.Type.KindId == RaidLocationKindId.Defensive)
                    notes.UserNote = AppModel.UserNotes[user.Id];
            }
            else if (br.ExternalSlotResult != null)
            {
                notes.BattleResultExternalSlotNote = new BattleResultExternalSlotNote()
                {
                    ExternalSlotResult = br.ExternalSlotResult,
                    OwnerId = br.DefenderUserId
                };
            }
            else
            {
                notes.UserNote = AppModel.UserNotes[br.DefenderUserId];
            }

            return notes;
        }

        #region Private Members

        /// <summary>
        /// Returns the location note for the battle's sector, or null unless the sector is
        /// user-type with a negative id; the note is stored under the negated id.
        /// </summary>
        private static LocationNote GetLocationNote(BattleResult br)
        {
            if (br == null)
                return null;

            if (br.SectorTypeId != MapObjectTypeId.User || br.SectorUserId >= 0)
                return null;

            return AppModel.LocationNotes[-br.SectorUserId];
        }

        /// <summary>
        /// Positive totals become " -N " using FormatHelper.FormatNumber with 10000 as its second
        /// argument, while zero gives " 0 ". Both forms keep a space on each side.
        /// </summary>
        private static string GetPureLossesTroopsStringValue(UserReadGuard user, Troops troops, TroopsKindId kindId)
        {
            var value = GetPureLossesTroopsValue(user, troops, kindId);
            var valueString = FormatHelper.FormatNumber(value, 10000);
            return string.Format(value > 0 ? " -{0} " : " 0 ", valueString);
        }

        /// <summary>
        /// Same formatting as the pure variant. The default parameters let a caller pass only the
        /// bonuses that apply.
        /// </summary>
        private static string GetLossesTroopsStringValueWithBonuses(UserReadGuard user, Troops troops, TroopsKindId kindId, TroopsPowerParams attackParams = new TroopsPowerParams(), TroopsPowerParams defParams = new TroopsPowerParams(), TroopsPowerParams reconParams = new TroopsPowerParams())
        {
            var value = GetLossesTroopsValueWithBonuses(user, troops, kindId, attackParams, defParams, reconParams);
            var valueString = FormatHelper.FormatNumber(value, 10000);
            return string.Format(value > 0 ? " -{0} " : " 0 ", valueString);
        }

        /// <summary>
        /// Sums per-unit power times count over every troop type, then rounds. Offensive totals
        /// give recon units zero power, and kinds other than the three handled add zero. Example:
        /// 10 units at 2.5 and 3 at 4 give 25 + 12 = 37. Math.Round rounds halves to even, so 36.5
        /// becomes 36. Null troops give 0.
        /// </summary>
        private static double GetPureLossesTroopsValue(UserReadGuard user, Troops troops, TroopsKindId kindId)
        {
            double value = 0;

            if (troops == null)
                return value;

            foreach (var keyValue in troops.CountByType)
            {
                // Each key of CountByType is a static object type id whose TroopsInfo gives the
                // unit's kind.
                var type = StaticData.GetObjectType(keyValue.Key);
                double power = 0;
                if (kindId == TroopsKindId.Offensive && type.TroopsInfo.KindId != TroopsKindId.Recon)
                    power = user.Troops.GetPureAttackPower(type);
                else if (kindId == TroopsKindId.Recon)
                    power = user.Troops.GetPureReconPower(type);
                else if (kindId == TroopsKindId.Defensive)
                    power = user.Troops.GetPureAverageDefenderPower(type);

                value += power*keyValue.Value;
            }

            return Math.Round(value);
        }

        /// <summary>
        /// Same loop as GetPureLossesTroopsValue, but it asks the troop model for powers with bonus
        /// parameters. Only the parameter set matching the kind is used.
        /// </summary>
        private static double GetLossesTroopsValueWithBonuses(UserReadGuard user, Troops troops, TroopsKindId kindId, TroopsPowerParams attackParams, TroopsPowerParams defenceParams, TroopsPowerParams reconParams)
        {
            double value = 0;

            if (troops == null)
                return value;

            foreach (var keyValue in troops.CountByType)
            {
                var type = StaticData.GetObjectType(keyValue.Key);
                double power = 0;
                if (kindId == TroopsKindId.Offensive && type.TroopsInfo.KindId != TroopsKindId.Recon)
                    power = user.Troops.GetAttackPower(type, attackParams);
                else if (kindId == TroopsKindId.Recon)
                    power = user.Troops.GetReconPower(type, reconParams);
                else if (kindId == TroopsKindId.Defensive)
                    power = user.Troops.GetAverageDefenderPower(type, defenceParams);

                value += power*keyValue.Value;
            }

            return Math.Round(value);
        }

        /// <summary>
        /// Picks the battle text from the perspective user's role, and the order of checks matters.
        /// External slots come first, then raids seen by the current user, then attacker, occupant,
        /// own-sector defender, reinforcing defender and sector owner. Alliance-city roles follow,
        /// and the generic reinforcement text comes last.
        /// </summary>
        private static string GetBattleMessage(Message message)
        {
            if (message == null)
                throw new NullReferenceException("Message is null");

            BattleResult battleResult = message.Body.BattleResult;
            if (battleResult == null)
                throw new NullReferenceException("BattleResul must be not null");

            long attackerId = battleResult.AttackerUserId;
            long defenderId = battleResult.DefenderUserId;
            long sectorId = battleResult.SectorUserId;
            // The builders below take userId != null as isAlly: a header RefUserId means the text
            // is written about that user rather than the current one.
            long? userId = message.Header.RefUserId;
            bool attackerWon = battleResult.AttackerWon;
            TroopsOrderId order = battleResult.AttackerTroopsOrder;
            bool isClanCity = battleResult.AllianceCityInfo != null;
            var isExternalBuilding = battleResult.ExternalSlotResult != null;
            var isRaidLocation = battleResult.SectorTypeId == MapObjectTypeId.RaidLocation;

            long userIdValue = userId ?? AppModel.UserId;
            bool isAttacker = userIdValue == attackerId;
            bool isDefender = userIdValue == defenderId;
            bool isSector = userIdValue == sectorId;
            // Holder and occupant are split on whether the sector belongs to the defender.
            // Example: attacker 5 and defender 9 at sector 9 give isAttackerHolder, while sector
            // 12 gives isAttackerOccupant.
            bool isAttackerHolder = isAttacker && sectorId == defenderId;
            bool isAttackerOccupant = isAttacker && sectorId != defenderId;
            // Separates a defender on their own sector from one defending a sector with another
            // id.
            bool isDefenderSectorHolder = isDefender && isSector;
            bool isDefenderReinforcement = isDefender && !isSector;
            bool isSectorHolder = isSector && !isDefender;
            bool isClanCityAttacker = isClanCity && isAttacker;
            bool isClanCityDefender = isClanCity && !isAttacker;

            // External slot battles skip every other role check and use only the holder and
            // own-sector-defender flags.
            if (isExternalBuilding)
            {
                return GetExternalBuildingMessage(isAttackerHolder, isDefenderSectorHolder, attackerWon, order, message);
            }

            // Raids are resolved this way only from the current user's own perspective, and the
            // raid location looked up is the other party. If it is not found, execution reaches
            // the exception at the end.
            if (isRaidLocation && userId == null)
            {
                using (UserReadGuard user = AppModel.ReadUserOrUseCurrent())
                {
                    RaidLocation raidLocation = user.Raids[isAttacker? defenderId: attackerId];
                    if (raidLocation != null)
                        return raidLocation.Type.KindId == RaidLocationKindId.Defensive
                                   ? GetReinforcementMessage(attackerWon, order, message)
                                   : GetAttakerMessage(attackerWon, false, order, message);
                }
            }
            else
            {
                // From here the first matching role wins. An attacker is never treated as sector
                // owner, and a defender on their own sector never reaches the isSector check.
                if (isAttackerHolder)
                    return GetAttakerMessage(attackerWon, userId != null, order, message);

                if (isAttackerOccupant)
                    return GetAttakerOcupantMessage(attackerWon, userId != null, order, message);

                if (isDefenderSectorHolder)
                    return GetDefenderSectorMessage(attackerWon, userId != null, order, message);

                if (isDefenderReinforcement)
                    return GetDefenderMessage(attackerWon, userId != null, order, message);

                if (isSector)
                    return GetSectorUserMessage(attackerWon, userId != null, order, message);

                // Alliance-city roles are reached only when none of the sector roles above
                // matched.
                if (isClanCityAttacker)
                    return GetAttackerAllianceCityMessage(attackerWon, order, message);

                if (isClanCityDefender)
                    return GetDeffenderAllianceCityMessage(attackerWon, order, message);

                return GetReinforcementMessage(attackerWon, order, message);
            }

            // Reached only from the raid branch when the raid location is missing.
            throw new InvalidOperationException("Report message must be not empty");
        }

        /// <summary>
        /// Raid battles are handled first. The current user, when not the battle's RefUserId and
        /// not the defender, gets their own sector name; other ids get the raid location's
        /// localized name and level. Everything else falls through, including raid lookups that
        /// find nothing: negative ids name a location, non-negative ones a user, and "[empty]"
        /// marks a miss.
        /// </summary>
        private static string GetName(Message message, long id)
        {
            var br = message.Body.BattleResult;
            if (br != null)
                if (br.SectorTypeId == MapObjectTypeId.RaidLocation)
                {
                    if (AppModel.UserId == id && AppModel.UserId != br.RefUserId && br.DefenderUserId != id)
                    {
                        var note = AppModel.UserNotes[id];
                        if (note != null)
                            return note.SectorName;
                    }
                    else
                    {
                        RaidLocation raidLocation;
                        using (var user = AppModel.ReadUserOrUseCurrent())
                        {
                            raidLocation = user.Raids.Locations.FirstOrDefault(location => location.Id == id);
                        }
                        if (raidLocation != null && raidLocation.Type != null)
                            return Localizer.Instance.Localize("common-raidLocationNameLevel", raidLocation.Type.Name,
                                                               raidLocation.Level);
                    }
                }
            if (id < 0)
            {
                LocationNote ln = AppModel.LocationNotes[-id];
                if (ln != null)
                {
                    if (!ln.IsDynamicMine)
                        return ln.Name;
                    
                    // Dynamic mines are named by their static mine type instead of the note's own
                    // Name.
                    MineType mineType = StaticData.Current.MineData.GetMineType(ln.MineInfo.TypeId);
                    if (mineType != null)
                        return mineType.TypeName;
                }
            }
            else
            {
                UserNote note = AppModel.UserNotes[id];
                if (note != null)
                    return note.SectorName;
            }
            return "[empty]";
        }

        /// <summary>
        /// Uses TechnologyId when present, otherwise the technology a drawing part belongs to,
        /// otherwise the "[technology]" placeholder.
        /// </summary>
        private static string GetTechName(Message message)
        {
            if (message.Body.TechnologyId.HasValue)
                return StaticData.GetObjectType(message.Body.TechnologyId.Value).Name;
            
            return message.Body.DrawingPart == null ? "[technology]" 
                                                    : StaticData.GetTechnologyForDrawing(message.Body.DrawingPart.TypeId).Name;
        }

        private static string GetTechPartName(Message message)
        {
            // Part is shown one-based: Part 0 reaches the template as 1.
            return message.Body.DrawingPart == null ? "[technologyPart]"
                                                    : Localizer.Instance.Localize("tools-adviserReports-drawingPart_part", message.Body.DrawingPart.Part + 1);
        }

        /// <summary>
        /// ChangedUserId names the user only for the three alliance-member message types. For
        /// everything else, or when it is null, the current user's counterpart is taken, and troops
        /// sent back from a negative sender use the recipient. A still-null id throws; a missing
        /// note gives "[friend]".
        /// </summary>
        private static string GetUserName(Message message)
        {
            long? userId = message.Body.ChangedUserId;
            if (userId == null || (message.Body.TypeId != MessageTypeId.AllianceMemberRankChanged &&
                                   message.Body.TypeId != MessageTypeId.AllianceMemberAdded &&
                                   message.Body.TypeId != MessageTypeId.AllianceMemberDeleted))
            {
                if (message.Body.TypeId == MessageTypeId.TroopsSentBack && message.Body.UserIdFrom < 0)
                    userId = message.Body.UserIdTo;
            else if (message.Body.UserIdFrom == AppModel.UserId)
                    userId = message.Body.UserIdTo;
                else
                    userId = message.Body.UserIdFrom;
            }
            if (userId == null)
                throw new InvalidOperationException("Unknown user id");
            UserNote note = AppModel.UserNotes[userId.Value];
            return note == null ? "[friend]" : note.SectorName;
        }

        private static string GetAllianceName(Message message)
        {
            // Falls back to "[alliance]" when the id or its note is missing.
            if (message.Body.AllianceId.HasValue)
            {
                AllianceNote allianceNote = AppModel.AllianceNotes[message.Body.AllianceId.Value];
                if (allianceNote != null)
                    return allianceNote.Name;
            }
            return "[alliance]";
        }

        private static string GetAllianceRank(Message message)
        {
            // Ranks at or below None give the placeholder instead of a key.
            if (message.Body.AllianceRankId.HasValue && 
                message.Body.AllianceRankId > AllianceMemberRankId.None)
                return Localizer.Instance.Localize(GetRankNameKey(message.Body.AllianceRankId.Value));
            
            return "[alliance_rank]";
        }

        /// <summary>
        /// Maps each rank to its localization key; values not listed give an empty key.
        /// </summary>
        private static string GetRankNameKey(AllianceMemberRankId rank)
        {
            switch (rank)
            {
                case AllianceMemberRankId.Leader:
                    return "tools-allianceMemberRankManager-leader";
                case AllianceMemberRankId.Deputy:
                    return "tools-allianceMemberRankManager-deputy";
                case AllianceMemberRankId.Procurator:
                    return "tools-allianceMemberRankManager-procurator";
                case AllianceMemberRankId.Elite:
                    return "tools-allianceMemberRankManager-elite";
                case AllianceMemberRankId.Diplomat:
                    return "tools-allianceMemberRankManager-diplomat";
                case AllianceMemberRankId.Intelligence:
                    return "tools-allianceMemberRankManager-intelligence";
                case AllianceMemberRankId.Attacker:
                    return "tools-allianceMemberRankManager-attacker";
                case AllianceMemberRankId.Defender:
                    return "tools-allianceMemberRankManager-defender";
                case AllianceMemberRankId.Staff:
                    return "tools-allianceMemberRankManager-staff";
                case AllianceMemberRankId.Recruit:
                    return "tools-allianceMemberRankManager-recruit";
                case AllianceMemberRankId.Trainee:
                    return "tools-allianceMemberRankManager-trainee";
                default:
                    return string.Empty;
            }
        }

        private static string GetAllyName(Message message)
        {
            // Uses the header's RefUserId user, else "[ally]".
            if (message.Header.RefUserId != null)
            {
                UserNote note = AppModel.UserNotes[message.Header.RefUserId.Value];
                if (note != null)
                    return note.SectorName;
            }
            return "[ally]";
        }

        private static string GetSectorPrefix(Message message)
        {
            // Localizes the sector template with an empty name and trims it, leaving only the
            // template's own words. Only positive user-type sectors get it. The empty result
            // elsewhere leaves double spaces that GetReportText collapses.
            var br = message.Body.BattleResult;
            return br != null && br.SectorTypeId == MapObjectTypeId.User && br.SectorUserId > 0
                       ? Localizer.Instance.Localize("tools-adviserReports-user_sector", string.Empty).Trim()
                       : string.Empty;
        }

        private static string GetAttackerName(Message message)
        {
            var br = message.Body.BattleResult;
            // Negative attackers, and raid attackers other than the current user, are named by the
            // common-morgana text. Otherwise the attacker's sector name is used, or "[attacker]".
            if (br.AttackerUserId < 0 || (br.SectorTypeId == MapObjectTypeId.RaidLocation && br.AttackerUserId != AppModel.UserId))
                return Localizer.Instance.Localize("common-morgana");
            var note = AppModel.UserNotes[br.AttackerUserId];
            return note == null ? "[attacker]" : note.SectorName;
        }

        private static string GetDefenderName(Message message)
        {
            var br = message.Body.BattleResult;
            // Same scheme for the defender. Negative ids use the common-morgana text, as does a
            // raid where the current user is the defender but not the battle's RefUserId.
            if (br.DefenderUserId < 0 || (br.SectorTypeId == MapObjectTypeId.RaidLocation && AppModel.UserId == br.DefenderUserId && AppModel.UserId != br.RefUserId))
                return Localizer.Instance.Localize("common-morgana");
            var note = AppModel.UserNotes[br.DefenderUserId];
            return note == null ? "[defender]" : note.SectorName;
        }

        private static string GetSectorOwnerName(Message message)
        {
            return GetName(message, message.Body.BattleResult.SectorUserId);
        }

        private static string GetSectorOccupier(Message message)
        {
            // The occupier is named only when the defender is not the sector owner; otherwise the
            // placeholder is returned.
            if (message.Body.BattleResult.DefenderUserId != message.Body.BattleResult.SectorUserId)
            {
                UserNote note = AppModel.UserNotes[message.Body.BattleResult.DefenderUserId];
                if (note != null)
                    return note.SectorName;
            }
            return "[sectorOccupier]";
        }

        private static string GetSectorOwnerOrSectorName(Message message)
        {
            var br = message.Body.BattleResult;
            // When the sector belongs to one of the fighters and its id is non-negative, the
            // user's name is wrapped in the sector template.
            if (br.SectorUserId == br.AttackerUserId || br.SectorUserId == br.DefenderUserId)
            {
                if (br.SectorUserId >= 0)
                {
                    UserNote note = AppModel.UserNotes[message.Body.BattleResult.SectorUserId];
                    if (note != null)
                        return Localizer.Instance.Localize("tools-adviserReports-user_sector", note.SectorName);
                    return "[sectorOwnerOrSectorName]";
                }
            }
            // Groups as (raid and sector is the defender) or negative sector; those cases get the
            // bare GetName result, all others the wrapped one.
            if (br.SectorTypeId == MapObjectTypeId.RaidLocation && br.SectorUserId == br.DefenderUserId || br.SectorUserId < 0)
                return GetName(message, br.SectorUserId);
            return Localizer.Instance.Localize("tools-adviserReports-user_sector", GetName(message, br.SectorUserId));
        }

        private static string GetAllianceAchievementName(Message message)
        {
            if (message.Body.AllianceAchievementTypeId.HasValue)
            {
                var arhvmnt = StaticData.Current.AllianceData.GetAchievementType(message.Body.AllianceAchievementTypeId.Value);
                if (arhvmnt != null)
                    return arhvmnt.TextName;
            }
            return "[allianceAchievement]";
        }

        private static string GetAllianceAchievementLevel(Message message)
        {
            // Invariant culture keeps the level as plain digits in every locale.
            return message.Body.AllianceAchievementLevel.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        public static string GetBattleResultTypeTitle(MilitaryReportItemContext.Result resultType)
        {
            // Any result other than Victory gets the defeat title.
            var localizeProperty = resultType == MilitaryReportItemContext.Result.Victory
                                   ? "forms-battleResultForm-victoryTitle"
                                   : "forms-battleResultForm-defeatTitle";
            return Localizer.Instance.Localize(localizeProperty);
        }

        #region Message texts

        // Сообщения для атакующего
        private static string GetAttackerAllianceCityMessage(bool attackerWon, TroopsOrderId order, Message message)
        {
            // Only intelligence and attack orders have alliance-city texts for the attacker; any
            // other order leaves the key null and throws.
            string key = null;
            switch (order)
            {
                case TroopsOrderId.Intelligence:
                    key = !attackerWon ? "tools-adviserReports-attackerLostIntelligence" : "tools-adviserReports-attackerWonIntelligence";
                    break;
                case TroopsOrderId.Attack:
                    key = !attackerWon ? "tools-adviserReports-attackerLostAttack" : "tools-adviserReports-attackerWonAttack";
                    break;
            }

            if (String.IsNullOrEmpty(key))
                throw new NullReferenceException("Empty localization key string"); ;

            return Localizer.Instance.Localize(key, GetSectorPrefix(message), GetSectorOwnerName(message));
        }
        // Сообщения для защитника
        private static string GetDeffenderAllianceCityMessage(bool attackerWon, TroopsOrderId order, Message message)
        {
            // Defender-side counterpart with its own allianceCity keys, filled with the attacker's
            // name and the sector owner's name.
            string key = null;
            switch (order)
            {
                case TroopsOrderId.Intelligence:
                    key = !attackerWon ? "tools-adviserReports-allianceCity-attackerLostIntelligence" : "tools-adviserReports-allianceCity-attackerWonIntelligence";
                    break;
                case TroopsOrderId.Attack:
                    key = !attackerWon ? "tools-adviserReports-allianceCity-attackerLostAttack" : "tools-adviserReports-allianceCity-attackerWonAttack";
                    break;
            }

            if (String.IsNullOrEmpty(key))
                throw new NullReferenceException("Empty localization key string"); ;

            return Localizer.Instance.Localize(key, GetAttackerName(message), GetSectorOwnerName(message));
        }

        private static string GetAttakerMessage(bool attackerWon, bool isAlly, TroopsOrderId order, Message message)
        {
            // Handles an attacker whose target sector belongs to the defender. Occupation, robbery
            // and intelligence have separate ally keys, attack does not, and any other order
            // throws.
            string key = null;
            switch (order)
            {
                case TroopsOrderId.Occupation:
                    if (isAlly)
                        key = attackerWon ? "tools-adviserReports-allyAttackerWonOccupation" : "tools-adviserReports-allyAttackerLostOccupation";
                    else
                        key = attackerWon ? "tools-adviserReports-attackerWonOccupation" : "tools-adviserReports-attackerLostOccupation";
                    break;
                case TroopsOrderId.Robbery:
                    if (isAlly)
                        key = attackerWon ? "tools-adviserReports-allyAttackerWonRobbery" : "tools-adviserReports-allyAttackerLostRobbery";
                    else
                        key = attackerWon ? "tools-adviserReports-attackerWonRobbery" : "tools-adviserReports-attackerLostRobbery";
                    break;
                case TroopsOrderId.Intelligence:
                    if (isAlly)
                        key = attackerWon ? "tools-adviserReports-allyAttackerWonIntelligence" : "tools-adviserReports-allyAttackerLostIntelligence";
                    else
                        key = attackerWon ? "tools-adviserReports-attackerWonIntelligence" : "tools-adviserReports-attackerLostIntelligence";
                    break;
                case TroopsOrderId.Attack:
                    key = attackerWon ? "tools-adviserReports-attackerWonAttack" : "tools-adviserReports-attackerLostAttack";
                    break;
            }

            if (String.IsNullOrEmpty(key))
                throw new NullReferenceException("Empty localization key string");

            // The argument list follows the key: own texts and all attack texts get prefix and
            // owner, while ally texts get the attacker's name first.
            return !isAlly || order == TroopsOrderId.Attack
                       ? Localizer.Instance.Localize(key, GetSectorPrefix(message), GetSectorOwnerName(message))
                       : Localizer.Instance.Localize(key, GetAttackerName(message), GetSectorPrefix(message),
                                                     GetSectorOwnerName(message));
        }

        private static string GetAttakerOcupantMessage(bool attackerWon, bool isAlly, TroopsOrderId order, Message message)
        {
            // Handles an attacker at a sector whose owner differs from the defender, so the
            // occupier's name is passed too. Ally texts start with the attacker's name and use the
            // owner-or-sector name. The own lost reinforcement text is the only one without the
            // sector prefix, attack has no ally variant, and other orders throw.
            switch (order)
            {
                case TroopsOrderId.Reinforcement:
                    if (isAlly)
                        return Localizer.Instance.Localize(attackerWon
                                                               ? "tools-adviserReports-allyAttackerOccupiedWonReinforcement"
                                                               : "tools-adviserReports-allyAttackerOccupiedLostReinforcement", GetAttackerName(message),
                                                           GetSectorOwnerOrSectorName(message), GetSectorOccupier(message));
                    return attackerWon
                               ? Localizer.Instance.Localize("tools-adviserReports-attackerOccupiedWonReinforcement",
                                                             GetSectorPrefix(message), GetSectorOwnerName(message),
                                                             GetSectorOccupier(message))
                               : Localizer.Instance.Localize("tools-adviserReports-attackerOccupiedLostReinforcement",
                                                             GetSectorOwnerName(message), GetSectorOccupier(message));
                case TroopsOrderId.Occupation:
                    if (isAlly)
                        return Localizer.Instance.Localize(attackerWon
                                                               ? "tools-adviserReports-allyAttackerOccupiedWonOccupation"
                                                               : "tools-adviserReports-allyAttackerOccupiedLostOccupation", GetAttackerName(message), GetSectorOwnerOrSectorName(message),
                                                           GetSectorOccupier(message));
                    return
                        Localizer.Instance.Localize(
                            attackerWon
                                ? "tools-adviserReports-attackerOccupiedWonOccupation"
                                : "tools-adviserReports-attackerOccupiedLostOccupation", GetSectorPrefix(message), GetSectorOwnerName(message), GetSectorOccupier(message));
                case TroopsOrderId.Robbery:
                    if (isAlly)
                        return Localizer.Instance.Localize(attackerWon
                                                               ? "tools-adviserReports-allyAttackerOccupiedWonRobbery"
                                                               : "tools-adviserReports-allyAttackerOccupiedLostRobbery", GetAttackerName(message), GetSectorOwnerOrSectorName(message),
                                                           GetSectorOccupier(message));
                    return
                        Localizer.Instance.Localize(
                            attackerWon
                                ? "tools-adviserReports-attackerOccupiedWonRobbery"
                                : "tools-adviserReports-attackerOccupiedLostRobbery", GetSectorPrefix(message), GetSectorOwnerName(message), GetSectorOccupier(message));
                case TroopsOrderId.Attack:
                    return
                        Localizer.Instance.Localize(
                            attackerWon
                                ? "tools-adviserReports-attackerOccupiedWonAttack"
                                : "tools-adviserReports-attackerOccupiedLostAttack", GetSectorPrefix(message), GetSectorOwnerName(message),
                            GetSectorOccupier(message));
                case TroopsOrderId.Intelligence:
                    if (isAlly)
                        return Localizer.Instance.Localize(attackerWon
                                                               ? "tools-adviserReports-allyAttackerOccupiedWonIntelligence"
                                                               : "tools-adviserReports-allyAttackerOccupiedLostIntelligence", GetAttackerName(message),
                                                           GetSectorOwnerOrSectorName(message), GetSectorOccupier(message));
                    return
                        Localizer.Instance.Localize(
                            attackerWon
                                ? "tools-adviserReports-attackerOccupiedWonIntelligence"
                                : "tools-adviserReports-attackerOccupiedLostIntelligence", GetSectorPrefix(message), GetSectorOwnerName(message), GetSectorOccupier(message));
                default:
                    throw new InvalidOperationException("Unknown TroopsOrderId");
            }
        }

        // Сообщения для защитника
        private static string GetDefenderMessage(bool attackerWon, bool isAlly, TroopsOrderId order, Message message)
        {
            // Handles a defender on a sector with another id. Ally texts add the defender's name
            // as third argument, attack has one text for both cases, and other orders throw.
            switch (order)
            {
                case TroopsOrderId.Reinforcement:
                    if (isAlly)
                        return Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-allyDefenderWonReinforcement" : "tools-adviserReports-allyDefenderLostReinforcement",
                                                           GetAttackerName(message), GetSectorOwnerOrSectorName(message), GetDefenderName(message));
                    return
                        Localizer.Instance.Localize(
                            attackerWon ? "tools-adviserReports-defenderWonReinforcement" : "tools-adviserReports-defenderLostReinforcement", GetAttackerName(message),
                            GetSectorOwnerOrSectorName(message));
                case TroopsOrderId.Occupation:
                    if (isAlly)
                        return Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-allyDefenderWonOccupation" : "tools-adviserReports-allyDefenderLostOccupation",
                                                           GetAttackerName(message), GetSectorOwnerOrSectorName(message), GetDefenderName(message));
                    return
                        Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-defenderWonOccupation"
                                                                : "tools-adviserReports-defenderLostOccupation", GetAttackerName(message),
                                                    GetSectorOwnerOrSectorName(message));
                case TroopsOrderId.Attack:
                    return Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-defenderWonAttack" : "tools-adviserReports-defenderLostAttack",
                                                       GetAttackerName(message), GetSectorOwnerOrSectorName(message));
                case TroopsOrderId.Robbery:
                    if (isAlly)
                        return Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-allyDefenderWonRobbery" : "tools-adviserReports-allyDefenderLostRobbery",
                                                           GetAttackerName(message), GetSectorOwnerOrSectorName(message), GetDefenderName(message));
                    return
                        Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-defenderWonRobbery" : "tools-adviserReports-defenderLostRobbery",
                                                    GetAttackerName(message), GetSectorOwnerOrSectorName(message));
                case TroopsOrderId.Intelligence:
                    if (isAlly)
                        return Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-allyDefenderWonIntelligence" : "tools-adviserReports-allyDefenderLostIntelligence",
                                                           GetAttackerName(message), GetSectorOwnerOrSectorName(message), GetDefenderName(message));
                    return
                        Localizer.Instance.Localize(
                            attackerWon ? "tools-adviserReports-defenderWonIntelligence" : "tools-adviserReports-defenderLostIntelligence",
                            GetAttackerName(message), GetSectorOwnerOrSectorName(message));
                default:
                    throw new InvalidOperationException("Unknown TroopsOrderId");
            }
        }

        private static string GetDefenderSectorMessage(bool attackerWon, bool isAlly, TroopsOrderId order, Message message)
        {
            // Handles a defender on their own sector. Only occupation, robbery and intelligence
            // have texts, so attack or reinforcement orders throw here.
            switch (order)
            {
                case TroopsOrderId.Occupation:
                    if (isAlly)
                        return Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-allyDefenderSectorWonOccupation" : "tools-adviserReports-allyDefenderSectorLostOccupation",
                                                           GetAttackerName(message), GetDefenderName(message));
                    return attackerWon
                               ? Localizer.Instance.Localize("tools-adviserReports-defenderSectorWonOccupation",
                                                             GetAttackerName(message))
                               : Localizer.Instance.Localize("tools-adviserReports-defenderSectorLostOccupation",
                                                             GetAttackerName(message));
                case TroopsOrderId.Robbery:
                    if (isAlly)
                        return Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-allyDefenderSectorWonRobbery" : "tools-adviserReports-allyDefenderSectorLostRobbery",
                                                           GetAttackerName(message), GetDefenderName(message));
                    return attackerWon
                               ? Localizer.Instance.Localize("tools-adviserReports-defenderSectorWonRobbery",
                                                             GetAttackerName(message))
                               : Localizer.Instance.Localize("tools-adviserReports-defenderSectorLostRobbery",
                                                             GetAttackerName(message));
                case TroopsOrderId.Intelligence:
                    if (isAlly)
                        return Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-allyDefenderSectorWonIntelligence" : "tools-adviserReports-allyDefenderSectorLostIntelligence",
                                                           GetAttackerName(message), GetDefenderName(message));
                    return attackerWon
                               ? Localizer.Instance.Localize("tools-adviserReports-defenderSectorWonIntelligence",
                                                             GetAttackerName(message))
                               : Localizer.Instance.Localize("tools-adviserReports-defenderSectorLostIntelligence",
                                                             GetAttackerName(message));
                default:
                    throw new InvalidOperationException("Unknown TroopsOrderId");
            }
        }

        private static string GetSectorUserMessage(bool attackerWon, bool isAlly, TroopsOrderId order, Message message)
        {
            // Handles a sector owner who did not defend. Reinforcement, occupation, robbery and
            // intelligence have texts, and an attack order throws. Ally texts put the sector
            // owner's name between the attacker and the defender.
            switch (order)
            {
                case TroopsOrderId.Reinforcement:
                    if (isAlly)
                        return Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-allySectorWonReinforcement" : "tools-adviserReports-allySectorLostReinforcement",
                                                           GetAttackerName(message), GetSectorOwnerName(message), GetDefenderName(message));
                    return
                        Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-sectorWonReinforcement" : "tools-adviserReports-sectorLostReinforcement",
                                                    GetAttackerName(message), GetDefenderName(message));
                case TroopsOrderId.Occupation:
                    if (isAlly)
                        return Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-allySectorWonOccupation" : "tools-adviserReports-allySectorLostOccupation",
                                                           GetAttackerName(message), GetSectorOwnerName(message), GetDefenderName(message));
                    return Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-sectorWonOccupation" : "tools-adviserReports-sectorLostOccupation",
                                                       GetAttackerName(message), GetDefenderName(message));
                case TroopsOrderId.Robbery:
                    if (isAlly)
                        return Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-allySectorWonRobbery" : "tools-adviserReports-allySectorLostRobbery",
                                                           GetAttackerName(message), GetSectorOwnerName(message), GetDefenderName(message));
                    return Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-sectorWonRobbery" : "tools-adviserReports-sectorLostRobbery",
                                                       GetAttackerName(message), GetDefenderName(message));
                case TroopsOrderId.Intelligence:
                    if (isAlly)
                        return Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-allySectorWonIntelligence" : "tools-adviserReports-allySectorLostIntelligence",
                                                           GetAttackerName(message), GetSectorOwnerName(message), GetDefenderName(message));
                    return Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-sectorWonIntelligence" : "tools-adviserReports-sectorLostIntelligence",
                                                       GetAttackerName(message), GetDefenderName(message));
                default:
                    throw new InvalidOperationException("Unknown TroopsOrderId");
            }
        }

        private static string GetReinforcementMessage(bool attackerWon, TroopsOrderId order, Message message)
        {
            // Text for the remaining roles. Attack and reinforcement orders throw, while each
            // handled order passes attacker name, sector prefix and owner name.
            switch (order)
            {
                case TroopsOrderId.Occupation:
                    return attackerWon
                               ? Localizer.Instance.Localize("tools-adviserReports-reinforcementWonOccupation",
                                                             GetAttackerName(message), GetSectorPrefix(message), GetSectorOwnerName(message))
                               : Localizer.Instance.Localize("tools-adviserReports-reinforcementLostOccupation",
                                                             GetAttackerName(message), GetSectorPrefix(message), GetSectorOwnerName(message));
                case TroopsOrderId.Robbery:
                    return attackerWon
                               ? Localizer.Instance.Localize("tools-adviserReports-reinforcementWonRobbery",
                                                             GetAttackerName(message), GetSectorPrefix(message), GetSectorOwnerName(message))
                               : Localizer.Instance.Localize("tools-adviserReports-reinforcementLostRobbery",
                                                             GetAttackerName(message), GetSectorPrefix(message), GetSectorOwnerName(message));
                case TroopsOrderId.Intelligence:
                    return attackerWon
                               ? Localizer.Instance.Localize("tools-adviserReports-reinforcementWonIntelligence",
                                                             GetAttackerName(message), GetSectorPrefix(message), GetSectorOwnerName(message))
                               : Localizer.Instance.Localize("tools-adviserReports-reinforcementLostIntelligence",
                                                             GetAttackerName(message), GetSectorPrefix(message), GetSectorOwnerName(message));
                default:
                    throw new InvalidOperationException("Unknown TroopsOrderId");
            }
        }

        private static string GetNewRaidLocationMessage(Message message)
        {
            // Story locations get their own text only when the message names a raid location found
            // in the user's raids; any other case uses the generic new-location text.
            if (message.Body.RaidLocationId != null)
            {
                RaidLocation raidLocation;
                using (var user = AppModel.ReadUserOrUseCurrent())
                {
                    raidLocation =
                        user.Raids.Locations.FirstOrDefault(
                            location => location.Id == message.Body.RaidLocationId);
                }
                if (raidLocation != null && raidLocation.IsStoryLocation)
                    return Localizer.Instance.Localize("tools-adviserReports-MessageInfo-newStoryLocation");
            }
            return Localizer.Instance.Localize("tools-adviserReports-MessageInfo24");
        }

        private static string GetExternalBuildingMessage(bool didUserAttack, bool didUserDefendedOwn, bool attackerWon, TroopsOrderId attackerOrder, Message message)
        {
            // Receives GetBattleMessage's isAttackerHolder and isDefenderSectorHolder flags. An
            // attacker at a slot whose sector differs from the defender therefore falls through to
            // the reinforcement text.
            if (didUserAttack)
                return GetAttackerExternalBuildingMessage(attackerWon, attackerOrder, message);

            if (didUserDefendedOwn)
                return GetDefenderExternalBuildingSectorMessage(attackerWon, attackerOrder, message);

            return GetExternalBuildingReinforcementMessage(attackerWon, attackerOrder, message);
        }

        private static string GetAttackerExternalBuildingMessage(bool attackerWon, TroopsOrderId order, Message message)
        {
            string key = null;
            // Only intelligence and attack orders have texts; any other order leaves the key null
            // and throws.
            switch (order)
            {
                case TroopsOrderId.Intelligence:
                    key = !attackerWon
                          ? "tools-adviserReports-attackerLostExtrnalBuildingIntelligence"
                          : "tools-adviserReports-attackerWonExternalBuildingIntelligence";
                    break;
                case TroopsOrderId.Attack:
                    key = !attackerWon
                          ? "tools-adviserReports-attackerLostExternalBuildingAttack"
                          : "tools-adviserReports-attackerWonExternalBuildingAttack";
                    break;
            }

            if (String.IsNullOrEmpty(key))
                throw new NullReferenceException("Empty localization key string"); ;

            return Localizer.Instance.Localize(key, GetSectorOwnerName(message), GetExternalBuildingName(message));
        }

        private static string GetDefenderExternalBuildingSectorMessage(bool attackerWon, TroopsOrderId order, Message message)
        {
            // Texts for a user defending a slot on their own sector, filled with the attacker's
            // name and the building name.
            switch (order)
            {
                case TroopsOrderId.Intelligence:
                    return attackerWon
                               ? Localizer.Instance.Localize("tools-adviserReports-defenderSectorWonExternalBuildingIntelligence",
                                             GetAttackerName(message), GetExternalBuildingName(message))
                               : Localizer.Instance.Localize("tools-adviserReports-defenderSectorLostExternalBuildingIntelligence",
                                             GetAttackerName(message), GetExternalBuildingName(message));
                case TroopsOrderId.Attack:
                    return attackerWon
                               ? Localizer.Instance.Localize("tools-adviserReports-defenderSectorWonExternalBuildingAttack",
                                             GetAttackerName(message), GetExternalBuildingName(message))
                               : Localizer.Instance.Localize("tools-adviserReports-defenderSectorLostExternalBuildingAttack",
                                             GetAttackerName(message), GetExternalBuildingName(message));
                default:
                    throw new InvalidOperationException("Unknown TroopsOrderId");
            }
        }

        private static string GetExternalBuildingReinforcementMessage(bool attackerWon, TroopsOrderId order, Message message)
        {
            // Texts for every other role, which also name the sector owner.
            switch (order)
            {
                case TroopsOrderId.Intelligence:
                    return attackerWon
                               ? Localizer.Instance.Localize("tools-adviserReports-reinforcementWonExternalBuildingIntelligence",
                                             GetAttackerName(message), GetSectorOwnerName(message), GetExternalBuildingName(message))
                               : Localizer.Instance.Localize("tools-adviserReports-reinforcementLostExternalBuildingIntelligence",
                                             GetAttackerName(message), GetSectorOwnerName(message), GetExternalBuildingName(message));
                case TroopsOrderId.Attack:
                    return attackerWon
                               ? Localizer.Instance.Localize("tools-adviserReports-reinforcementWonExternalBuildingAttack",
                                             GetAttackerName(message), GetSectorOwnerName(message), GetExternalBuildingName(message))
                               : Localizer.Instance.Localize("tools-adviserReports-reinforcementLostExternalBuildingAttack",
                                             GetAttackerName(message), GetSectorOwnerName(message), GetExternalBuildingName(message));
                default:
                    throw new InvalidOperationException("Unknown TroopsOrderId");
            }
        }

        private static string GetExternalBuildingName(Message message)
        {
            var br = message.Body.BattleResult;
            // Gives the placeholder when the battle has no slot result. Otherwise it delegates to
            // the type-id overload, which GetReportText also calls directly for reinforcement
            // arrivals.
            return br == null || br.ExternalSlotResult == null
                       ? "[building_name]"
                       : GetExternalBuildingName(br.ExternalSlotResult.BuildingTypeId);
        }

        private static string GetExternalBuildingName(ExternalBuildingTypeId id)
        {
            // Reads the name from static external slot data, with the same placeholder when the
            // type is unknown.
            ExternalBuildingType type = StaticData.Current.ExternalSlotsData.GetExternalBuildingType(id);
            return type != null ? type.Name : "[building_name]";
        }
        #endregion

        #endregion
    }
}
