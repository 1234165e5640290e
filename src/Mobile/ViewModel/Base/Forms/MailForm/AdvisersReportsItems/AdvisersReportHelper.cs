/*
 * Turns game mail messages (battles, alliance events, reinforcements, resource deliveries,
 * research, teleportation, raid locations) into what an advisers' report list shows: a localized
 * sentence, a win/lose/reinforcement state with two troop-power figures, and the user, location or
 * raid-location notes that picture each side. GetReportText switches on the message type. For
 * battles, GetBattleMessage works out the viewer's role and hands off to a builder that picks a
 * localization key from the troops order and the outcome. The viewer is Header.RefUserId when set,
 * otherwise AppModel.UserId. Names come from the shared AppModel.UserNotes, LocationNotes and
 * AllianceNotes caches, where a negative id means a location and is negated before indexing
 * LocationNotes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Achievements;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Messages.Data;
using Assets.Core.Model.Gameplay.Raids.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems
{
    public static class AdvisersReportHelper
    {
        /// <summary>
        /// Memo of military details keyed by message header id. It is private to this non-partial
        /// class, and the class only adds entries, so a message's figures are computed once from
        /// the user state at first request and reused after that.
        /// </summary>
        private static readonly Dictionary<long, MilitaryDetails> MilitaryReportDetailses = new Dictionary<long, MilitaryDetails>();

        /// <summary>
        /// Returns the cached details for this message if present. Otherwise it builds the state
        /// and the two display values, stores them under Header.Id and returns the stored instance,
        /// so repeated calls for one message yield the same object.
        /// </summary>
        public static MilitaryDetails GetMilitaryDetails(UserReadGuard user, Message message)
        {
            MilitaryDetails militaryDetails;
            if (MilitaryReportDetailses.TryGetValue(message.Header.Id, out militaryDetails))
            {
                return militaryDetails;
            }

            string rightValue, leftValue;
            TroopsKindId kindId, opponentTroopskindId;
            MilitaryReportItemContext.States state;
            var messageType = message.Body.TypeId;
            switch (messageType)
            {
                case MessageTypeId.BattleResult:
                    // A battle result is Win or Lose from the viewer's side as decided by
                    // GetWonState, which throws if the message carries no BattleResult.
                    state = GetWonState(message) ? MilitaryReportItemContext.States.Win : MilitaryReportItemContext.States.Lose;
                    break;
   
                // A novice-protection message is always a loss with zero on both sides. It is
                // cached and returned at once, without reading troops or a BattleResult.
                case MessageTypeId.UserUnderNoviceProtection:
                    state = MilitaryReportItemContext.States.Lose;
                    MilitaryReportDetailses.Add(message.Header.Id, new MilitaryDetails { State = state, RightValue = " 0", LeftValue = " 0" });
                    return MilitaryReportDetailses[message.Header.Id];

                // Every other message type is shown as a reinforcement. Only the right value is
                // filled for it.
                default:
                    state = MilitaryReportItemContext.States.Reinforcement;
                    break;
            }

            leftValue = string.Empty;
            if(state == MilitaryReportItemContext.States.Reinforcement)
            {
                // Right value is the defensive power of the troops in the message body, counted as
                // own troops, prefixed with a plus sign. Example: power 1500 gives "+1500". Unlike
                // losses, it is not passed through FormatHelper.
                rightValue = string.Format("+{0}", user.Troops.GetTroopsPower(message.Body.Troops, TroopsKindId.Defensive, true));
            }
            else
            {
                var battleResult = message.Body.BattleResult;
                // A scouting battle measures both sides' losses as Recon troops, whoever attacked.
                if(battleResult.AttackerTroopsOrder == TroopsOrderId.Intelligence)
                {
                    kindId = opponentTroopskindId = TroopsKindId.Recon;
                }
                else
                {
                    // Compared with user.Id from the guard, not with RefUserId. If the player
                    // attacked, their losses count as Attacking troops and the opponent's as
                    // Defensive; otherwise the kinds are swapped.
                    var attackerIsPlayer = battleResult.AttackerUserId == user.Id;
                    opponentTroopskindId = attackerIsPlayer ? TroopsKindId.Defensive : TroopsKindId.Attacking;
                    kindId = attackerIsPlayer ? TroopsKindId.Attacking : TroopsKindId.Defensive;
                }

                // Right holds the opponent's losses (isOwn false) and left holds the player's own
                // losses (isOwn true), each formatted as " -N " or " 0 ".
                rightValue = GetLossesTroopsStringValue(user, battleResult.OpponentTroopsLosses, opponentTroopskindId, false);
                leftValue =  GetLossesTroopsStringValue(user, battleResult.TroopsLosses, kindId, true);
            }

            var detalses = new MilitaryDetails { State = state, RightValue = rightValue, LeftValue = leftValue };
            MilitaryReportDetailses.Add(message.Header.Id, detalses);
            return MilitaryReportDetailses[message.Header.Id];
        }
        
        /// <summary>
        /// Builds the one-line report text for a message. Types not listed in the switch yield an
        /// empty string, as do reinforcement and resource branches whose id checks match no case. A
        /// null message raises NullReferenceException.
        /// </summary>
        public static string GetReportText(Message message)
        {
            if (message == null)
            {
                throw new NullReferenceException("Message is null");
            }

            var messageText = string.Empty;
            var messageType = message.Body.TypeId;
            switch (messageType)
            {
                case MessageTypeId.RaidLocationAdded:
                    messageText = GetNewRaidLocationMessage(message);
                    break;

                case MessageTypeId.AllianceInvited:
                    // Localize receives the placeholder values directly; the same pattern is used
                    // for most alliance messages below.
                    messageText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo18", GetUserName(message), GetAllianceName(message));
                    break;

                case MessageTypeId.AllianceRequestAccepted:
                    messageText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo19", GetUserName(message), GetAllianceName(message));
                    break;

                case MessageTypeId.AllianceMemberAdded:
                    // Here the localized template is fetched without arguments and then filled by
                    // string.Format, so this key's text must use {0}-style placeholders.
                    messageText = string.Format(Localizer.Instance.Localize("tools-adviserReports-MessageInfo25"), GetUserName(message));
                    break;

                case MessageTypeId.AllianceRequestDeclined:
                    messageText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo20", GetUserName(message), GetAllianceName(message));
                    break;

                case MessageTypeId.AllianceAchievementCompleted:
                    // Level is passed as the text of AllianceAchievementLevel; the name falls back
                    // to a placeholder when the achievement type is unknown.
                    messageText = Localizer.Instance.Localize("tools-adviserReports-AllianceAchievementCompleted", GetAllianceAchievementName(message), GetAllianceAchievementLevel(message));
                    break;

                case MessageTypeId.AllianceRemoved:
                    messageText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo21", GetUserName(message), GetAllianceName(message));
                    break;

                case MessageTypeId.AllianceMemberDeleted:
                    messageText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo26", GetUserName(message));
                    break;

                case MessageTypeId.AllianceRankChanged:
                    messageText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo22", GetUserName(message), GetAllianceName(message), GetAllianceRank(message));
                    break;

                case MessageTypeId.AllianceMemberRankChanged:
                    messageText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo27", GetUserName(message), GetAllianceRank(message));
                    break;

                case MessageTypeId.TechnologyResearched:
                    messageText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo13", GetTechName(message));
                    break;

                case MessageTypeId.DrawingPartResearched:
                    // Technology name comes from TechnologyId or the drawing part's technology;
                    // the part number is shown one-based.
                    messageText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo17", GetTechName(message), GetTechPartName(message));
                    break;

                case MessageTypeId.DynamicMineResourcesArrived:
                    messageText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo-dynamicMine");
                    break;

                case MessageTypeId.DynamicMineTargetMineCantBeAttacked:
                    messageText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo-dynamicMineExpired");
                    break;

                // With RefUserId set, the report is seen through an ally. The sentence depends on
                // whether that ally sent or received the troops. If the ally is neither sender nor
                // receiver, the text stays empty.
                case MessageTypeId.ReinforcmentArrived:
                    if (message.Header.RefUserId != null)
                    {
                        if (message.Body.UserIdFrom == message.Header.RefUserId)
                        {
                            messageText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo3", GetAllyName(message), GetSectorPrefix(message), GetUserName(message));
                        }
                        else if (message.Body.UserIdTo == message.Header.RefUserId)
                        {
                            messageText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo4", GetUserName(message), GetAllyName(message));
                        }
                    }
                    else
                    {
                        // Without RefUserId the same choice is made relative to the current user:
                        // sender gets MessageInfo1 with the sector prefix, receiver gets
                        // MessageInfo2.
                        if (message.Body.UserIdFrom == AppModel.UserId)
                        {
                            messageText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo1", GetSectorPrefix(message), GetUserName(message));
                        }
                        else if (message.Body.UserIdTo == AppModel.UserId)
                        {
                            messageText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo2", GetUserName(message));
                        }
                    }

                    break;

                case MessageTypeId.TroopsSentBack:
                    messageText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo5", GetUserName(message));
                    break;

                case MessageTypeId.BattleResult:
                    messageText = GetBattleMessage(message);
                    break;

                case MessageTypeId.AllianceCityUnitsMoveBack:
                    messageText = Localizer.Instance.Localize("tools-adviserReports-messageInfo-allianceCityUnitsMoveBack");
                    break;

                case MessageTypeId.AllianceCityDeleted:
                    messageText = Localizer.Instance.Localize("tools-adviserReports-messageInfo-allianceCityDeleted");
                    break;

                case MessageTypeId.ResourcesArrived:
                    // Only a delivery to the current user with both ids present takes this branch.
                    // A negative sender id is a location such as a mine; a non-negative one is
                    // another player.
                    if (message.Body.UserIdTo.HasValue && message.Body.UserIdFrom.HasValue && message.Body.UserIdTo == AppModel.UserId)
                    {
                        if (message.Body.UserIdFrom.HasValue && message.Body.UserIdFrom.Value < 0)
                        {
                            // A location without a cached note counts as one that is no mine.
                            var note = AppModel.LocationNotes[-message.Body.UserIdFrom.Value];
                            // Example: UserIdFrom -12 reads LocationNotes[12]; a note with
                            // MineInfo selects MessageInfo6.
                            messageText = Localizer.Instance.Localize(note == null || note.MineInfo == null ?
                                                                      "tools-adviserReports-MessageInfo23" :
                                                                      "tools-adviserReports-MessageInfo6"
                                                                     );
                        }
                        else
                        {
                            messageText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo7", GetUserName(message));
                        }
                    }
                    else
                    {
                        // Reached when the current user sent the resources or either id is
                        // missing; the counterpart's name comes from GetUserName.
                        messageText = Localizer.Instance.Localize("tools-adviserReports-MessageInfo8", GetUserName(message));
                    }

                    break;

                case MessageTypeId.UserUnderNoviceProtection:
                    // Novice-protection messages reuse the battle wording only when a battle
                    // result is attached; otherwise the text stays empty.
                    if (message.Body.BattleResult != null)
                    {
                        messageText = GetBattleMessage(message);
                    }
                    break;

                case MessageTypeId.TeleportationFailed:
                    // Both teleport positions are rendered through LocationsHelper.GetMapPosString
                    // before localizing.
                    messageText = Localizer.Instance.Localize("tools-adviserReports-teleportationFailed", LocationsHelper.GetMapPosString(message.Body.ToMapPos));
                    break;

                case MessageTypeId.TeleportationSucceeded:
                    messageText = Localizer.Instance.Localize("tools-adviserReports-teleportationSucceeded", LocationsHelper.GetMapPosString(message.Body.ToMapPos), LocationsHelper.GetMapPosString(message.Body.FromMapPos));
                    break;

                case MessageTypeId.TeleportationTargetHasMoved:
                    messageText = Localizer.Instance.Localize("tools-adviserReports-teleportationTargetHasMoved", LocationsHelper.GetMapPosString(message.Body.ToMapPos));
                    break;

                case MessageTypeId.TeleportationTargetIsInactive:
                    messageText = Localizer.Instance.Localize("tools-adviserReports-teleportationTargetIsInactive");
                    break;
            }

            // Empty placeholder values, such as an empty sector prefix, leave doubled spaces in
            // the localized text. Each pass replaces pairs, so a run of four spaces becomes two
            // and then one.
            while (messageText.IndexOf("  ") > 0)
            {
                messageText = messageText.Replace("  ", " ");
            }

            return messageText;
        }

        /// <summary>
        /// True for a robbery aimed at a user sector whose id is positive, or for any robbery
        /// reported in a novice-protection message. A null battle result gives false.
        /// </summary>
        public static bool IsRobbery(BattleResult br, MessageTypeId msgTypeId)
        {
            return br != null && (
                (br.SectorTypeId == MapObjectTypeId.UserOrLocation && br.SectorUserId > 0 && br.AttackerTroopsOrder == TroopsOrderId.Robbery) ||
                 (msgTypeId == MessageTypeId.UserUnderNoviceProtection && br.AttackerTroopsOrder == TroopsOrderId.Robbery));
        }

        /// <summary>
        /// True when an intelligence result is attached or the attacker's order was Intelligence. A
        /// null battle result gives false.
        /// </summary>
        public static bool IsIntelligence(BattleResult br, MessageTypeId msgTypeId)
        {
            return br != null && (
                br.IntelligenceResult != null ||
                br.AttackerTroopsOrder == TroopsOrderId.Intelligence ||
                (msgTypeId == MessageTypeId.UserUnderNoviceProtection && br.AttackerTroopsOrder == TroopsOrderId.Intelligence));
        }

        public static bool IsUserSector(BattleResult br)
        {
            // A user sector has a non-negative SectorUserId; negative ids in UserOrLocation
            // sectors are locations.
            return br != null && (br.SectorTypeId == MapObjectTypeId.UserOrLocation && br.SectorUserId >= 0);
        }

        public static bool IsMineLocation(BattleResult br)
        {
            // GetLocationNote returns null for anything but a location sector, so non-location
            // sectors and uncached notes both give false.
            var note = GetLocationNote(br);
            return note != null && note.IsMine;
        }

        public static bool IsDynamicMineLocation(BattleResult br)
        {
            var note = GetLocationNote(br);
            return note != null && note.IsDynamicMine;
        }

        public static bool IsRaidLocation(BattleResult br)
        {
            // A null battle result is never a raid location.
            if (br == null)
            {
                return false;
            }

            return br.SectorTypeId == MapObjectTypeId.RaidLocation;
        }

        public static bool IsTowerLocation(BattleResult br)
        {
            if (br == null)
            {
                return false;
            }

            // Only UserOrLocation sectors with a negative id are locations; any other sector
            // cannot be a tower.
            if (br.SectorTypeId != MapObjectTypeId.UserOrLocation || br.SectorUserId >= 0)
            {
                return false;
            }
            
            // The sector id is negated for the cache lookup, so SectorUserId -42 reads
            // LocationNotes[42]. A missing note gives false.
            var note = AppModel.LocationNotes[-br.SectorUserId];
            return note != null && note.IsTower;
        }

        public static bool IsClanCity(BattleResult br)
        {
            // An attached AllianceCityInfo is what marks an alliance-city battle here and in
            // GetNotes and GetBattleMessage.
            return br != null && br.AllianceCityInfo != null;
        }

        /// <summary>
        /// Decides whether the battle went the viewer's way. The viewer is RefUserId when set, else
        /// the current user. The viewer counts as attacking side when they are the attacker or
        /// appear among Supporters, which may be null. They win when the attacking side won, or
        /// when they were on neither attacking role and the attacker lost. Example: viewer is the
        /// defender and AttackerWon is false, so the result is true.
        /// </summary>
        public static bool GetWonState(Message message)
        {
            if (message == null)
            {
                throw new NullReferenceException("Message is null");
            }

            var battleResult = message.Body.BattleResult;
            if (battleResult == null)
            {
                throw new NullReferenceException("BattleResul must be not null");
            }

            var attackerIsPlayer = battleResult.AttackerUserId == (message.Header.RefUserId ?? AppModel.UserId);
            var supporterIsPlayer = battleResult.Supporters != null &&
                                    battleResult.Supporters.Any(s => s.UserId == (message.Header.RefUserId ?? AppModel.UserId));
            return ((attackerIsPlayer || supporterIsPlayer) && battleResult.AttackerWon)
                   || (!attackerIsPlayer && !supporterIsPlayer && !battleResult.AttackerWon);
        }
        
        /// <summary>
        /// Holds at most the notes that GetNotes and its variants fill in. Usually only one field
        /// is set by those methods.
        /// </summary>
        public struct Notes
        {
            /// <summary>
            /// True when no note was resolved, including when a cache lookup returned null; callers
            /// treat this as the Morgana side.
            /// </summary>
            public bool IsMorgana {get { return UserNote == null && RaidLocation == null && LocationNote == null; }}
            public UserNote UserNote;
            public RaidLocation RaidLocation;
            public LocationNote LocationNote;
        }

        /// <summary>
        /// Resolves the note that pictures the other party in a report. Non-battle messages pick a
        /// user or location id from the message. Battles pick the raid location, the alliance city,
        /// the sector owner or the attacker. A null message raises NullReferenceException.
        /// </summary>
        public static Notes GetNotes(Message message)
        {
            if (message == null)
            {
                throw new NullReferenceException("Message is null");
            }

            var notes = new Notes();
            if (message.Body.TypeId != MessageTypeId.BattleResult)
            {
                long? userId = null;
                // Through an ally, the note shown is the ally's own, whichever of sender or
                // receiver they were. If they are neither, the later fallbacks decide.
                if (message.Header.RefUserId != null)
                {
                    if (message.Body.UserIdFrom == message.Header.RefUserId)
                    {
                        userId = message.Body.UserIdFrom;
                    }
                    else if (message.Body.UserIdTo == message.Header.RefUserId)
                    {
                        userId = message.Body.UserIdTo;
                    }
                }
                else
                {
                    // Troops sent back from a location (negative sender) are pictured by the
                    // receiver.
                    if (message.Body.TypeId == MessageTypeId.TroopsSentBack && 
                       (message.Body.UserIdFrom != null && message.Body.UserIdFrom.Value < 0))
                    {
                        userId = message.Body.UserIdTo;
                    }
                    else if (message.Body.UserIdFrom == AppModel.UserId)
                    {
                        // Otherwise the counterpart of the current user is chosen. Dynamic-mine
                        // expiry messages always take the sender, which is the mine location.
                        userId = message.Body.UserIdTo;
                    }
                    else if (message.Body.UserIdTo == AppModel.UserId || message.Body.TypeId == MessageTypeId.DynamicMineTargetMineCantBeAttacked)
                    {
                        userId = message.Body.UserIdFrom;
                    }

                    // For alliance city upgrades or downgrades, the city is found as the cached
                    // location note occupied by the message's alliance. Its id is negated so that
                    // the negative-id rule below reads it back from LocationNotes.
                    if (message.Body.TypeId == MessageTypeId.AllianceAchievementCompleted &&
                        message.Body.AllianceAchievementTypeId != null &&
                        (message.Body.AllianceAchievementTypeId.Value == AllianceAchievementTypeId.CityDowngraded ||
                        message.Body.AllianceAchievementTypeId.Value == AllianceAchievementTypeId.CityUpgraded))
                    {
                        var allianceCity = AppModel.LocationNotes.Get().FirstOrDefault(ln => ln.OccupantAllianceId != null &&
                                                      message.Body.AllianceId != null &&
                                                      ln.OccupantAllianceId.Value == message.Body.AllianceId.Value);
                        if (allianceCity != null)
                        {
                            userId = -allianceCity.Id;
                        }
                    }

                    // ChangedUserId is used only when no id was found above, as in alliance member
                    // messages.
                    if (!userId.HasValue && message.Body.ChangedUserId != null)
                    {
                        userId = message.Body.ChangedUserId;
                    }
                }

                // Last fallback is the receiver. With no id at all, the empty Notes (IsMorgana) is
                // returned.
                userId = !userId.HasValue ? message.Body.UserIdTo : userId;
                if (!userId.HasValue)
                {
                    return notes;
                }

                if (userId.HasValue && userId.Value < 0)
                {
                    // Negative ids are locations. Example: -5 reads LocationNotes[5].
                    notes.LocationNote = AppModel.LocationNotes[-userId.Value];
                }
                else
                {
                    notes.UserNote = AppModel.UserNotes[userId.Value];
                }
            }
            else if (message.Header.RefUserId != null)
            {
                // A battle seen through an ally shows that ally's note.
                notes.UserNote = AppModel.UserNotes[message.Header.RefUserId.Value];
            }
            else
            {
                var br = message.Body.BattleResult;
                // RefUserId is null in this branch, so the viewer is the current user.
                var isUserAttacker = (message.Header.RefUserId ?? AppModel.UserId) == br.AttackerUserId;
                // These three flags together are true whenever the user attacked, or whenever the
                // sector owner is not the defender. That selects the sector owner as the target
                // instead of the attacker below.
                var hasClanCity = isUserAttacker && br.SectorUserId == br.DefenderUserId;
                var isAttackerAlly = isUserAttacker && br.SectorUserId != br.DefenderUserId;
                var isDeffenderAlly = !isUserAttacker && br.SectorUserId != br.DefenderUserId;
                if (br.SectorTypeId == MapObjectTypeId.RaidLocation && message.Header.RefUserId == null)
                {
                    using (var user = AppModel.ReadUserOrUseCurrent())
                    {
                        // Raid opponents are raid locations, not users: the opponent is the
                        // defender if the user attacked, else the attacker. The note is read while
                        // the user guard is held.
                        notes.RaidLocation = user.Raids.Locations.FirstOrDefault(location => location.Id == (isUserAttacker ? br.DefenderUserId : br.AttackerUserId));
                    }
                }
                else if (br.AllianceCityInfo != null)
                {
                    // CityId is used as the LocationNotes key as is, without negation.
                    notes.LocationNote = AppModel.LocationNotes[br.AllianceCityInfo.CityId];
                }
                else
                {
                    // Example: the user defends their own sector (sector equals defender, user not
                    // attacking), so all flags are false and the attacker is shown. If the user
                    // attacked, the sector owner is shown.
                    var targetId = (hasClanCity || isAttackerAlly || isDeffenderAlly)
                               ? message.Body.BattleResult.SectorUserId
                               : message.Body.BattleResult.AttackerUserId;
                    if (targetId < 0)
                    {
                        notes.LocationNote = AppModel.LocationNotes[-targetId];
                    }
                    else
                    {
                        notes.UserNote = AppModel.UserNotes[targetId];
                    }
                }
            }
            return notes;
        }

        public static Notes GetNotes(UserReadGuard user, long targetId)
        {
            // Only UserNote is set, from AppModel.UserNotes; a missing note leaves IsMorgana true.
            var note = AppModel.UserNotes[targetId];
            return new Notes {UserNote = note};
        }

        /// <summary>
        /// Resolves the note for the attacking side of a battle. Throws NullReferenceException when
        /// the message or its BattleResult is null.
        /// </summary>
        public static Notes GetAttackerNotes(UserReadGuard user, Message message)
        {
            if (message == null)
            {
                throw new NullReferenceException("Message is null");
            }

            var battleResult = message.Body.BattleResult;
            if (battleResult == null)
            {
                throw new NullReferenceException("BattleResul must be not null");
            }

            var notes = new Notes();
            // A negative attacker is a location. It gets a note only if it is a mine or a city;
            // other locations leave Notes empty and so Morgana.
            if (battleResult.AttackerUserId < 0)
            {
                var note = AppModel.LocationNotes[-battleResult.AttackerUserId];
                if (note != null)
                {
                    if (note.MineInfo != null || note.IsCity)
                    {
                        notes.LocationNote = note;
                    }
                }
            }
            else if (battleResult.SectorTypeId == MapObjectTypeId.RaidLocation)
            {
                // In a raid the sector is the raid location. An attack on a non-defensive raid
                // location was made by the user, so the user's own note is shown. A defensive one
                // leaves the attacker empty.
                var location = user.Raids.Locations.FirstOrDefault(l => l.Id == battleResult.SectorUserId);
                if (location != null && location.Type.KindId != RaidLocationKindId.Defensive)
                {
                    notes.UserNote = AppModel.UserNotes[user.Id];
                }
            }
            else
            {
                // Otherwise the attacker is a player and their user note is used.
                notes.UserNote = AppModel.UserNotes[battleResult.AttackerUserId];
            }
            return notes;
        }

        /// <summary>
        /// Resolves the note for the defending side of a battle. Throws NullReferenceException when
        /// the message or its BattleResult is null.
        /// </summary>
        public static Notes GetDefenderNotes(UserReadGuard user, Message message)
        {
            if (message == null)
            {
                throw new NullReferenceException("Message is null");
            }

            var battleResult = message.Body.BattleResult;
            if (battleResult == null)
            {
                throw new NullReferenceException("BattleResul must be not null");
            }

            var notes = new Notes();
            var userId = message.Header.RefUserId ?? AppModel.UserId;
            // True when the user is in an alliance and leads it.
            var isUserAlliancePirect = user.Alliance.HasAlliance && user.Alliance.IsAllianceLead;
            var allianceDoingBattle = message.Body.BattleResult != null && (message.Body.BattleResult.AttackerTroopsOrder == TroopsOrderId.Attack || 
                                                                             message.Body.BattleResult.AttackerTroopsOrder == TroopsOrderId.Intelligence);
            // Marks an attack or scouting by the user's alliance leadership against a defender
            // that is not the alliance's own city, including when that city or its id is unknown.
            var anotherCity = isUserAlliancePirect && allianceDoingBattle &&
                              (user.Alliance.City == null || user.Alliance.City.Id == null || battleResult.DefenderUserId != user.Alliance.City.Id.Value);
            // Outside raids, if the viewer is none of sector owner, defender and attacker, and the
            // case above does not apply, the viewer's own note is shown on the defending side.
            if (battleResult.SectorTypeId != MapObjectTypeId.RaidLocation &&
                battleResult.SectorUserId != userId &&
                battleResult.DefenderUserId != userId &&
                battleResult.AttackerUserId != userId &&
                !anotherCity)
            {
                notes.UserNote = AppModel.UserNotes[userId];
            }
            else if (battleResult.DefenderUserId < 0)
            {
                // A negative defender is a location: mines and cities show their location note.
                // Otherwise the defending alliance's owner is shown when that alliance is cached.
                var note = AppModel.LocationNotes[-battleResult.DefenderUserId];
                if (note != null && (note.MineInfo != null || note.IsCity))
                {
                    notes.LocationNote = note;
                }
                else if (battleResult.DefenderAllianceId != null)
                {
                    var allianceNote = AppModel.AllianceNotes[battleResult.DefenderAllianceId.Value];
                    if (allianceNote != null)
                    {
                        notes.UserNote = AppModel.UserNotes[allianceNote.OwnerUserId];
                    }
                }
            }
            else if (battleResult.SectorTypeId == MapObjectTypeId.RaidLocation)
            {
                // In a raid, only a defensive raid location puts the user on the defending side.
                // Non-defensive raids leave this side empty.
                var location = user.Raids.Locations.FirstOrDefault(l => l.Id == battleResult.SectorUserId);
                if (location != null && location.Type.KindId == RaidLocationKindId.Defensive)
                {
                    notes.UserNote = AppModel.UserNotes[user.Id];
                }
            }
            else
            {
                // Otherwise the defender is a player and their user note is used.
                notes.UserNote = AppModel.UserNotes[battleResult.DefenderUserId];
            }
            return notes;
        }

        /// <summary>
        /// Shared lookup for the mine checks. Returns a location note only for UserOrLocation
        /// sectors with a negative id, read through the negated id; everything else gives null.
        /// </summary>
        private static LocationNote GetLocationNote(BattleResult br)
        {
            if (br == null)
            {
                return null;
            }

            if (br.SectorTypeId != MapObjectTypeId.UserOrLocation || br.SectorUserId >= 0)
            {
                return null;
            }

            return AppModel.LocationNotes[-br.SectorUserId];
        }

        /// <summary>
        /// LeftValue shows the viewer's side (own losses, or empty for reinforcements). RightValue
        /// shows the opponent's losses or the reinforcement power.
        /// </summary>
        public class MilitaryDetails
        {
            public MilitaryReportItemContext.States State;
            public string LeftValue;
            public string RightValue;
        }

        private static string GetLossesTroopsStringValue(UserReadGuard user, Troops troops, TroopsKindId kindId, bool isOwn)
        {
            // The same power calculation as for reinforcements, with the troop kind and ownership
            // chosen by the caller.
            var power = user.Troops.GetTroopsPower(troops, kindId, isOwn);
            var formatedValue = FormatHelper.FormatNumber(power, 10000);
            // A positive power gives " -N " with the formatted number; zero or less gives " 0 "
            // and the formatted value is not shown. Both keep the surrounding spaces.
            return string.Format(power > 0 ? " -{0} " : " 0 ", formatedValue);
        }

        /// <summary>
        /// Chooses which role builder words a battle. The checks run in a fixed order and the first
        /// matching role wins. When none matches, the reinforcement builder is used. Throws
        /// NullReferenceException when the message or its BattleResult is null.
        /// </summary>
        private static string GetBattleMessage(Message message)
        {
            if (message == null)
            {
                throw new NullReferenceException("Message is null");
            }

            var battleResult = message.Body.BattleResult;
            if (battleResult == null)
            {
                throw new NullReferenceException("BattleResul must be not null");
            }

            var attackerUserId = battleResult.AttackerUserId;
            var defenderUserId = battleResult.DefenderUserId;
            var sectorUserId = battleResult.SectorUserId;
            var userId = message.Header.RefUserId;
            var attackerWon = battleResult.AttackerWon;
            var order = battleResult.AttackerTroopsOrder;
            var ally = battleResult.AllianceCityInfo != null;
            var isRaidLocation = battleResult.SectorTypeId == MapObjectTypeId.RaidLocation;
            // A RefUserId means the battle is reported about an ally. This flag is passed to the
            // builders as their isAlly argument.
            var hasUserId = userId != null;
            var isUserAttacker = (userId ?? AppModel.UserId) == attackerUserId;
            var isUserDefender = (userId ?? AppModel.UserId) == defenderUserId;
            var isUserSectorOwner = (userId ?? AppModel.UserId) == sectorUserId;
            // The user attacked the sector's owner directly. The next flag covers attacking
            // someone who occupies another player's sector.
            var isUserAttackerOcupantSector = isUserAttacker && sectorUserId == defenderUserId;
            var isUserAttackerNotOcupantSector = isUserAttacker && sectorUserId != defenderUserId;
            // The defender flags split on whether the user also owns the sector.
            // isUserSectorNotOccupied is the owner of a sector held by someone else.
            var isUserDefenderSector = isUserDefender && isUserSectorOwner;
            var isUserDefenderNotSector = isUserDefender && !isUserSectorOwner;
            var isUserSectorNotOccupied = isUserSectorOwner && !isUserDefender;
            var isUserAttackerCity = ally && isUserAttacker;
            var isUserDefenderCity = ally && !isUserAttacker;

            // Raids seen directly by the user look up the raid by the opponent's id and throw
            // InvalidOperationException if it is absent. Non-defensive raids use the plain
            // attacker wording; defensive ones use the reinforcement wording.
            if (isRaidLocation && !hasUserId)
            {
                using (var user = AppModel.ReadUserOrUseCurrent())
                {
                    var raid = user.Raids[isUserAttacker ? defenderUserId : attackerUserId];
                    if (raid == null)
                    {
                        throw new InvalidOperationException("Report message must be not empty");
                    }

                    return raid.Type.KindId != RaidLocationKindId.Defensive ?
                        GetAttakerMessage(attackerWon, false, order, message) :
                        GetReinforcementMessage(attackerWon, order, message);
                }
            }

            if (isUserAttackerOcupantSector)
            {
                return GetAttakerMessage(attackerWon, hasUserId, order, message);
            }

            if (isUserAttackerNotOcupantSector)
            {
                return GetAttakerOcupantMessage(attackerWon, hasUserId, order, message);
            }

            if (isUserDefenderSector)
            {
                return GetDefenderSectorMessage(attackerWon, hasUserId, order, message);
            }

            if (isUserDefenderNotSector)
            {
                return GetDefenderMessage(attackerWon, hasUserId, order, message);
            }

            if (isUserSectorNotOccupied)
            {
                return GetSectorUserMessage(attackerWon, hasUserId, order, message);
            }

            if (isUserAttackerCity)
            {
                return GetAttackerAllianceCityMessage(attackerWon, order, message);
            }

            if (isUserDefenderCity)
            {
                return GetDeffenderAllianceCityMessage(attackerWon, order, message);
            }
            
            // The reinforcement builder only knows Occupation, Robbery and Intelligence; any other
            // order throws InvalidOperationException.
            return GetReinforcementMessage(attackerWon, order, message);
        }

        /// <summary>
        /// Display name for a battle participant or sector id. Raid sectors are resolved first and
        /// fall through to the general rules when nothing is found. Returns "[empty]" when no note
        /// gives a name.
        /// </summary>
        private static string GetName(Message message, long id)
        {
            var battleResult = message.Body.BattleResult;
            if (battleResult != null && battleResult.SectorTypeId == MapObjectTypeId.RaidLocation)
            {
                // In a raid, the current user's own id shows their sector name, unless they are
                // the battle's RefUserId or the defender. Every other id is looked up among the
                // user's raid locations.
                if (AppModel.UserId == id && AppModel.UserId != battleResult.RefUserId &&
                    battleResult.DefenderUserId != id)
                {
                    var uNote = AppModel.UserNotes[id];
                    if (uNote != null)
                    {
                        return uNote.SectorName;
                    }
                }
                else
                {
                    RaidLocation location;
                    using (var user = AppModel.ReadUserOrUseCurrent())
                    {
                        location = user.Raids.Locations.FirstOrDefault(l => l.Id == id);
                    }

                    if (location != null && location.Type != null)
                    {
                        // Raid locations are named by their type name and level, read from the
                        // guard before it is disposed.
                        return Localizer.Instance.Localize("common-raidLocationNameLevel", location.Type.Name, location.Level);
                    }
                }
            }

            // Negative ids are locations: plain locations show their note name, dynamic mines show
            // their mine type name. Zero and positive ids are users.
            if (id < 0)
            {
                var note = AppModel.LocationNotes[-id];
                if (note != null)
                {
                    if (!note.IsDynamicMine)
                    {
                        return note.Name;
                    }

                    var mineType = StaticData.Current.MineData.GetMineType(note.MineInfo.TypeId);
                    if (mineType != null)
                    {                        
                        return mineType.TypeName;
                    }
                }
            }
            else
            {
                var userNote = AppModel.UserNotes[id];
                if (userNote != null)
                {
                    return userNote.SectorName;
                }
            }
            return "[empty]";
        }

        private static string GetTechName(Message message)
        {
            // TechnologyId takes priority. Otherwise the technology that owns the drawing part is
            // named. With neither, a placeholder is shown.
            return message.Body.TechnologyId.HasValue ? (string)StaticData.GetObjectType(message.Body.TechnologyId.Value).Name : 
                message.Body.DrawingPart != null ? (string)StaticData.GetTechnologyForDrawing(message.Body.DrawingPart.TypeId).Name : "[technology]";
        }

        private static string GetTechPartName(Message message)
        {
            // Part is zero-based in the message and shown one-based, so Part 0 reads as part 1.
            return message.Body.DrawingPart != null ? Localizer.Instance.Localize("tools-adviserReports-drawingPart_part", message.Body.DrawingPart.Part + 1) : "[technologyPart]";
        }

        /// <summary>
        /// Names the other party of a non-battle message. ChangedUserId is used only for alliance
        /// member rank change, add and delete messages.
        /// </summary>
        private static string GetUserName(Message message)
        {
            long? id = message.Body.ChangedUserId;
            if (message.Body.ChangedUserId == null || (message.Body.TypeId != MessageTypeId.AllianceMemberRankChanged && 
                message.Body.TypeId != MessageTypeId.AllianceMemberAdded && message.Body.TypeId != MessageTypeId.AllianceMemberDeleted))
            {
                // For every other message, troops sent back from a location name the receiver.
                // Otherwise it names whichever of sender and receiver is not the current user.
                // Example: From is the current user and To is 9, so user 9 is named.
                if(message.Body.TypeId == MessageTypeId.TroopsSentBack && (message.Body.UserIdFrom != null && message.Body.UserIdFrom.Value < 0))
                {
                    id = message.Body.UserIdTo;
                }
                else
                {
                    id = message.Body.UserIdFrom == AppModel.UserId ? message.Body.UserIdTo : message.Body.UserIdFrom;
                }
            }
            
            // Throws InvalidOperationException when no id was found. A missing note yields the
            // "[friend]" placeholder instead.
            if (id == null)
            {
                throw new InvalidOperationException("Unknown user id");
            }
            
            var note = AppModel.UserNotes[id.Value];
            return note == null ? "[friend]" : note.SectorName;
        }

        private static string GetAllianceName(Message message)
        {
            // Falls back to "[alliance]" when the message has no alliance id or the alliance is
            // not cached.
            if (message.Body.AllianceId != null)
            {
                var note = AppModel.AllianceNotes[message.Body.AllianceId.Value];
                if (note != null)
                {
                    return note.Name;
                }
            }

            return "[alliance]";
        }

        private static string GetAllianceRank(Message message)
        {
            // Only a present, positive rank id is localized; null or non-positive values give
            // "[alliance_rank]".
            if (message.Body.AllianceRankId != null && message.Body.AllianceRankId > 0)
            {
                return Localizer.Instance.Localize(GetRankNameKey(message.Body.AllianceRankId.Value));
            }

            return "[alliance_rank]";
        }

        /// <summary>
        /// Maps a member rank to its localization key; a rank not listed returns an empty key.
        /// </summary>
        private static String GetRankNameKey(AllianceMemberRankId rank)
        {
            var ret = string.Empty;

            switch (rank)
            {
                case AllianceMemberRankId.Leader:
                    ret = "tools-allianceMemberRankManager-leader";
                    break;

                case AllianceMemberRankId.Deputy:
                    ret = "tools-allianceMemberRankManager-deputy";
                    break;

                case AllianceMemberRankId.Procurator:
                    ret = "tools-allianceMemberRankManager-procurator";
                    break;

                case AllianceMemberRankId.Elite:
                    ret = "tools-allianceMemberRankManager-elite";
                    break;

                case AllianceMemberRankId.Diplomat:
                    ret = "tools-allianceMemberRankManager-diplomat";
                    break;

                case AllianceMemberRankId.Intelligence:
                    ret = "tools-allianceMemberRankManager-intelligence";
                    break;

                case AllianceMemberRankId.Attacker:
                    ret = "tools-allianceMemberRankManager-attacker";
                    break;
                
                case AllianceMemberRankId.Defender:
                    ret = "tools-allianceMemberRankManager-defender";
                    break;
                
                case AllianceMemberRankId.Staff:
                    ret = "tools-allianceMemberRankManager-staff";
                    break;
                
                case AllianceMemberRankId.Recruit:
                    ret = "tools-allianceMemberRankManager-recruit";
                    break;
                
                case AllianceMemberRankId.Trainee:
                    ret = "tools-allianceMemberRankManager-trainee";
                    break;
            }

            return ret;
        }

        private static string GetAllyName(Message message)
        {
            // The ally is the RefUserId player. Without one, or without a cached note, the
            // "[ally]" placeholder is used.
            if (message.Header.RefUserId != null)
            {
                var note = AppModel.UserNotes[message.Header.RefUserId.Value];
                if (note != null)
                {
                    return note.SectorName;
                }
            }

            return "[ally]";
        }

        private static string GetSectorPrefix(Message message)
        {
            var battleResult = message.Body.BattleResult;
            // Only a player-owned sector (positive id) gets the prefix. It is localized with an
            // empty name and trimmed, so only the prefix words remain. Elsewhere the empty result
            // leaves doubled spaces that GetReportText collapses.
            if (battleResult != null && battleResult.SectorTypeId == MapObjectTypeId.UserOrLocation && battleResult.SectorUserId > 0)
            {
                return Localizer.Instance.Localize("tools-adviserReports-user_sector", string.Empty).Trim();
            }

            return string.Empty;
        }

        private static string GetAttackerName(Message message)
        {
            var battleResult = message.Body.BattleResult;
            // Locations (negative ids) and raid attackers other than the current user are shown as
            // the localized Morgana name.
            if (battleResult.AttackerUserId < 0 ||
                    (battleResult.SectorTypeId == MapObjectTypeId.RaidLocation && battleResult.AttackerUserId != AppModel.UserId))
            {
                return Localizer.Instance.Localize("common-morgana");
            }

            var note = AppModel.UserNotes[battleResult.AttackerUserId];
            return note == null ? "[attacker]" : note.SectorName;
        }

        private static string GetDefenderName(Message message)
        {
            var battleResult = message.Body.BattleResult;
            // A location defender, or the current user defending in a raid while not being the
            // battle's RefUserId, is shown as Morgana.
            if (battleResult.DefenderUserId < 0 ||
                ((battleResult.SectorTypeId == MapObjectTypeId.RaidLocation && AppModel.UserId == battleResult.DefenderUserId) && AppModel.UserId != battleResult.RefUserId))
            {
                return Localizer.Instance.Localize("common-morgana");
            }

            var note = AppModel.UserNotes[battleResult.DefenderUserId];
            return note == null ? "[defender]" : note.SectorName;
        }

        private static string GetSectorOwnerName(Message message)
        {
            // Goes through GetName, so raid and location sectors get their own naming rules.
            return GetName(message, message.Body.BattleResult.SectorUserId);
        }

        private static String GetSectorOccupier(Message message)
        {
            // An occupier exists only when the defender is not the sector owner. Otherwise, or
            // when the defender is not cached, "[sectorOccupier]" is returned.
            if (message.Body.BattleResult.DefenderUserId != message.Body.BattleResult.SectorUserId)
            {
                var note = AppModel.UserNotes[message.Body.BattleResult.DefenderUserId];
                if (note != null)
                {
                    return note.SectorName;
                }
            }
            
            return "[sectorOccupier]";
        }

        /// <summary>
        /// When the sector owner fought in the battle, a user sector is wrapped in the user_sector
        /// phrase and a location gets its bare name. When the owner did not fight, a location
        /// (negative id) gets its bare name and a user sector is wrapped in the phrase. In the
        /// else-if, &amp;&amp; binds tighter than ||.
        /// </summary>
        private static string GetSectorOwnerOrSectorName(Message message)
        {
            var battleResult = message.Body.BattleResult;
            if (battleResult.SectorUserId == battleResult.AttackerUserId || battleResult.SectorUserId == battleResult.DefenderUserId)
            {
                if (battleResult.SectorUserId >= 0)
                {
                    var note = AppModel.UserNotes[message.Body.BattleResult.SectorUserId];
                    if (note != null)
                    {
                        return Localizer.Instance.Localize("tools-adviserReports-user_sector", note.SectorName);
                    }
                }
                else
                {
                    return GetName(message, battleResult.SectorUserId);
                }
            }
            else if (battleResult.SectorTypeId == MapObjectTypeId.RaidLocation && battleResult.SectorUserId == battleResult.DefenderUserId || battleResult.SectorUserId < 0)
            {
                return GetName(message, battleResult.SectorUserId);
            }
            else
            {
                return Localizer.Instance.Localize("tools-adviserReports-user_sector", GetName(message, battleResult.SectorUserId));    
            }

            // Reached only when the sector owner fought and has a non-negative id but no cached
            // user note.
            return "[sectorOwnerOrSectorName]";
        }

        private static string GetAllianceAchievementName(Message message)
        {
            // A missing type id or unknown achievement type gives "[allianceAchievement]".
            if (message.Body.AllianceAchievementTypeId.HasValue)
            {
                var type = StaticData.Current.AllianceData.GetAchievementType(message.Body.AllianceAchievementTypeId.Value);
                if (type != null)
                {
                    return type.TextName;
                }
            }

            return "[allianceAchievement]";
        }

        private static string GetAllianceAchievementLevel(Message message)
        {
            return message.Body.AllianceAchievementLevel.ToString();
        }

        public static string GetBattleResultTypeTitle(MilitaryReportItemContext.Result resultType)
        {
            // Positive maps to the victory title; every other result maps to the defeat title.
            var localizationKey = resultType == MilitaryReportItemContext.Result.Positive ? "forms-battleResultForm-victoryTitle" : "forms-battleResultForm-defeatTitle";
            return Localizer.Instance.Localize(localizationKey);
        }

        /// <summary>
        /// Alliance-city wording only exists for Intelligence and Attack orders. Any other order
        /// leaves the key empty and throws NullReferenceException.
        /// </summary>
        private static string GetAttackerAllianceCityMessage(bool attackerWon, TroopsOrderId order, Message message)
        {
            string localizationKey = null;
            switch (order)
            {
                case TroopsOrderId.Intelligence:
                    localizationKey = attackerWon ? "tools-adviserReports-attackerWonIntelligence" : "tools-adviserReports-attackerLostIntelligence";
                    break;

                case TroopsOrderId.Attack:
                    localizationKey = attackerWon ? "tools-adviserReports-attackerWonAttack" : "tools-adviserReports-attackerLostAttack";
                    break;
            }

            if (string.IsNullOrEmpty(localizationKey))
            {
                throw new NullReferenceException("Empty localization key string");
            }

            return Localizer.Instance.Localize(localizationKey, GetSectorPrefix(message), GetSectorOwnerName(message));
        }

        /// <summary>
        /// Same order limits as the attacker alliance-city builder, but the sentence names the
        /// attacker instead of a sector prefix.
        /// </summary>
        private static string GetDeffenderAllianceCityMessage(bool attackerWon, TroopsOrderId order, Message message)
        {
            string localizationKey = null;
            switch (order)
            {
                case TroopsOrderId.Intelligence:
                    localizationKey = attackerWon ? "tools-adviserReports-allianceCity-attackerWonIntelligence" : "tools-adviserReports-allianceCity-attackerLostIntelligence";
                    break;

                case TroopsOrderId.Attack:
                    localizationKey = attackerWon ? "tools-adviserReports-allianceCity-attackerWonAttack" : "tools-adviserReports-allianceCity-attackerLostAttack";
                    break;
            }

            if (string.IsNullOrEmpty(localizationKey))
            {
                throw new NullReferenceException("Empty localization key string");
            }

            return Localizer.Instance.Localize(localizationKey, GetAttackerName(message), GetSectorOwnerName(message));
        }

        /// <summary>
        /// Wording for a user, or an ally when isAlly is set, who attacked the sector owner
        /// directly. Reinforcement orders have no key and throw NullReferenceException.
        /// </summary>
        private static string GetAttakerMessage(bool attackerWon, bool isAlly, TroopsOrderId order, Message message)
        {
            string localizationKey = null;
            switch (order)
            {
                case TroopsOrderId.Occupation:
                    localizationKey = isAlly ?
                            attackerWon ? "tools-adviserReports-allyAttackerWonOccupation" : "tools-adviserReports-allyAttackerLostOccupation" :
                            attackerWon ? "tools-adviserReports-attackerWonOccupation" : "tools-adviserReports-attackerLostOccupation";
                    break;

                case TroopsOrderId.Robbery:
                    localizationKey = isAlly ?
                            attackerWon ? "tools-adviserReports-allyAttackerWonRobbery" : "tools-adviserReports-allyAttackerLostRobbery" :
                            attackerWon ? "tools-adviserReports-attackerWonRobbery" : "tools-adviserReports-attackerLostRobbery";
                    break;

                case TroopsOrderId.Intelligence:
                    localizationKey = isAlly ?
                            attackerWon ? "tools-adviserReports-allyAttackerWonIntelligence" : "tools-adviserReports-allyAttackerLostIntelligence" :
                            attackerWon ? "tools-adviserReports-attackerWonIntelligence" : "tools-adviserReports-attackerLostIntelligence";
                    break;

                case TroopsOrderId.Attack:
                    // Attack has no ally variant, so it uses the same key whether or not the
                    // report is about an ally.
                    localizationKey = attackerWon ? "tools-adviserReports-attackerWonAttack" : "tools-adviserReports-attackerLostAttack";
                    break;
            }

            if (string.IsNullOrEmpty(localizationKey))
            {
                throw new NullReferenceException("Empty localization key string");
            }

            // Ally keys also name the attacker as the first argument. The Attack key always takes
            // only the prefix and the owner name.
            return isAlly && order != TroopsOrderId.Attack ? Localizer.Instance.Localize(localizationKey, GetAttackerName(message), GetSectorPrefix(message), GetSectorOwnerName(message)) :
                            Localizer.Instance.Localize(localizationKey, GetSectorPrefix(message), GetSectorOwnerName(message));
        }

        /// <summary>
        /// Wording for attacking a sector occupied by someone other than its owner; the occupier's
        /// name is always the last argument. Ally variants name the attacker and use the
        /// owner-or-sector phrase.
        /// </summary>
        private static string GetAttakerOcupantMessage(bool attackerWon, bool isAlly, TroopsOrderId order, Message message)
        {
            switch (order)
            {
                case TroopsOrderId.Reinforcement:
                    // The non-ally lost-reinforcement sentence takes no sector prefix, unlike the
                    // won one.
                    return isAlly ?
                        Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-allyAttackerOccupiedWonReinforcement" : "tools-adviserReports-allyAttackerOccupiedLostReinforcement", GetAttackerName(message), GetSectorOwnerOrSectorName(message), GetSectorOccupier(message)) :
                        attackerWon ?
                            Localizer.Instance.Localize("tools-adviserReports-attackerOccupiedWonReinforcement", GetSectorPrefix(message), GetSectorOwnerName(message), GetSectorOccupier(message)) :
                            Localizer.Instance.Localize("tools-adviserReports-attackerOccupiedLostReinforcement", GetSectorOwnerName(message), GetSectorOccupier(message));

                case TroopsOrderId.Occupation:
                    return isAlly ?
                        Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-allyAttackerOccupiedWonOccupation" : "tools-adviserReports-allyAttackerOccupiedLostOccupation", GetAttackerName(message), GetSectorOwnerOrSectorName(message), GetSectorOccupier(message)) :
                        Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-attackerOccupiedWonOccupation" : "tools-adviserReports-attackerOccupiedLostOccupation", GetSectorPrefix(message), GetSectorOwnerName(message), GetSectorOccupier(message));

                case TroopsOrderId.Robbery:
                    return isAlly ?
                        Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-allyAttackerOccupiedWonRobbery" : "tools-adviserReports-allyAttackerOccupiedLostRobbery", GetAttackerName(message), GetSectorOwnerOrSectorName(message), GetSectorOccupier(message)) :
                        Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-attackerOccupiedWonRobbery" : "tools-adviserReports-attackerOccupiedLostRobbery", GetSectorPrefix(message), GetSectorOwnerName(message), GetSectorOccupier(message));

                case TroopsOrderId.Attack:
                    return Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-attackerOccupiedWonAttack" : "tools-adviserReports-attackerOccupiedLostAttack", GetSectorPrefix(message), GetSectorOwnerName(message), GetSectorOccupier(message));

                case TroopsOrderId.Intelligence:
                    return isAlly ?
                        Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-allyAttackerOccupiedWonIntelligence" : "tools-adviserReports-allyAttackerOccupiedLostIntelligence", GetAttackerName(message), GetSectorOwnerOrSectorName(message), GetSectorOccupier(message)) :
                        Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-attackerOccupiedWonIntelligence" : "tools-adviserReports-attackerOccupiedLostIntelligence", GetSectorPrefix(message), GetSectorOwnerName(message), GetSectorOccupier(message));
            }

            // Reached for any order the switch does not list.
            throw new InvalidOperationException("Unknown TroopsOrderId");
        }

        /// <summary>
        /// Wording for a user or ally who defended a sector they do not own. Ally variants append
        /// the defender's name. Attack has no ally variant.
        /// </summary>
        private static string GetDefenderMessage(bool attackerWon, bool isAlly, TroopsOrderId order, Message message)
        {
            switch (order)
            {
                case TroopsOrderId.Reinforcement:
                    return isAlly ?
                        Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-allyDefenderWonReinforcement" : "tools-adviserReports-allyDefenderLostReinforcement", GetAttackerName(message), GetSectorOwnerOrSectorName(message), GetDefenderName(message)) :
                        Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-defenderWonReinforcement" : "tools-adviserReports-defenderLostReinforcement", GetAttackerName(message), GetSectorOwnerOrSectorName(message));

                case TroopsOrderId.Occupation:
                    return isAlly ?
                        Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-allyDefenderWonOccupation" : "tools-adviserReports-allyDefenderLostOccupation", GetAttackerName(message), GetSectorOwnerOrSectorName(message), GetDefenderName(message)) :
                        Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-defenderWonOccupation" : "tools-adviserReports-defenderLostOccupation", GetAttackerName(message), GetSectorOwnerOrSectorName(message));

                case TroopsOrderId.Attack:
                    return Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-defenderWonAttack" : "tools-adviserReports-defenderLostAttack", GetAttackerName(message), GetSectorOwnerOrSectorName(message));

                case TroopsOrderId.Robbery:
                    return isAlly ?
                        Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-allyDefenderWonRobbery" : "tools-adviserReports-allyDefenderLostRobbery", GetAttackerName(message), GetSectorOwnerOrSectorName(message), GetDefenderName(message)) :
                        Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-defenderWonRobbery" : "tools-adviserReports-defenderLostRobbery", GetAttackerName(message), GetSectorOwnerOrSectorName(message));

                case TroopsOrderId.Intelligence:
                    return isAlly ?
                        Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-allyDefenderWonIntelligence" : "tools-adviserReports-allyDefenderLostIntelligence", GetAttackerName(message), GetSectorOwnerOrSectorName(message), GetDefenderName(message)) :
                        Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-defenderWonIntelligence" : "tools-adviserReports-defenderLostIntelligence", GetAttackerName(message), GetSectorOwnerOrSectorName(message));
            }

            throw new InvalidOperationException("Unknown TroopsOrderId");
        }

        /// <summary>
        /// Wording for defending one's own sector. Only Occupation, Robbery and Intelligence are
        /// covered; Reinforcement and Attack throw InvalidOperationException.
        /// </summary>
        private static string GetDefenderSectorMessage(bool attackerWon, bool isAlly, TroopsOrderId order, Message message)
        {
            switch (order)
            {
                case TroopsOrderId.Occupation:
                    return isAlly ?
                        Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-allyDefenderSectorWonOccupation" : "tools-adviserReports-allyDefenderSectorLostOccupation", GetAttackerName(message), GetDefenderName(message)) :
                        Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-defenderSectorWonOccupation" : "tools-adviserReports-defenderSectorLostOccupation", GetAttackerName(message));

                case TroopsOrderId.Robbery:
                    return isAlly ?
                        Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-allyDefenderSectorWonRobbery" : "tools-adviserReports-allyDefenderSectorLostRobbery", GetAttackerName(message), GetDefenderName(message)) :
                        Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-defenderSectorWonRobbery" : "tools-adviserReports-defenderSectorLostRobbery", GetAttackerName(message));

                case TroopsOrderId.Intelligence:
                    return isAlly ?
                        Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-allyDefenderSectorWonIntelligence" : "tools-adviserReports-allyDefenderSectorLostIntelligence", GetAttackerName(message), GetDefenderName(message)) :
                        Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-defenderSectorWonIntelligence" : "tools-adviserReports-defenderSectorLostIntelligence", GetAttackerName(message));
            }

            throw new InvalidOperationException("Unknown TroopsOrderId");
        }

        /// <summary>
        /// Wording for the owner of a sector that someone else held during the battle. Attack
        /// orders are not covered and throw InvalidOperationException.
        /// </summary>
        private static string GetSectorUserMessage(bool attackerWon, bool isAlly, TroopsOrderId order, Message message)
        {
            switch (order)
            {
                case TroopsOrderId.Reinforcement:
                    return isAlly ?
                        Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-allySectorWonReinforcement" : "tools-adviserReports-allySectorLostReinforcement", GetAttackerName(message), GetSectorOwnerName(message), GetDefenderName(message)) :
                        Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-sectorWonReinforcement" : "tools-adviserReports-sectorLostReinforcement", GetAttackerName(message), GetDefenderName(message));

                case TroopsOrderId.Occupation:
                    return isAlly ?
                        Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-allySectorWonOccupation" : "tools-adviserReports-allySectorLostOccupation", GetAttackerName(message), GetSectorOwnerName(message), GetDefenderName(message)) :
                        Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-sectorWonOccupation" : "tools-adviserReports-sectorLostOccupation", GetAttackerName(message), GetDefenderName(message));

                case TroopsOrderId.Robbery:
                    return isAlly ?
                        Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-allySectorWonRobbery" : "tools-adviserReports-allySectorLostRobbery", GetAttackerName(message), GetSectorOwnerName(message), GetDefenderName(message)) :
                        Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-sectorWonRobbery" : "tools-adviserReports-sectorLostRobbery", GetAttackerName(message), GetDefenderName(message));

                case TroopsOrderId.Intelligence:
                    return isAlly ?
                        Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-allySectorWonIntelligence" : "tools-adviserReports-allySectorLostIntelligence", GetAttackerName(message), GetSectorOwnerName(message), GetDefenderName(message)) :
                        Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-sectorWonIntelligence" : "tools-adviserReports-sectorLostIntelligence", GetAttackerName(message), GetDefenderName(message));
            }

            throw new InvalidOperationException("Unknown TroopsOrderId");
        }

        /// <summary>
        /// Used for raid defenses and for viewers matching no other role. Every sentence names the
        /// attacker, the sector prefix and the sector owner.
        /// </summary>
        private static string GetReinforcementMessage(bool attackerWon, TroopsOrderId order, Message message)
        {
            switch (order)
            {
                case TroopsOrderId.Occupation:
                    return Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-reinforcementWonOccupation" : "tools-adviserReports-reinforcementLostOccupation", GetAttackerName(message), GetSectorPrefix(message), GetSectorOwnerName(message));

                case TroopsOrderId.Robbery:
                    return Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-reinforcementWonRobbery" : "tools-adviserReports-reinforcementLostRobbery", GetAttackerName(message), GetSectorPrefix(message), GetSectorOwnerName(message));

                case TroopsOrderId.Intelligence:
                    return Localizer.Instance.Localize(attackerWon ? "tools-adviserReports-reinforcementWonIntelligence" : "tools-adviserReports-reinforcementLostIntelligence", GetAttackerName(message), GetSectorPrefix(message), GetSectorOwnerName(message));
            }

            throw new InvalidOperationException("Unknown TroopsOrderId");
        }

        /// <summary>
        /// A story raid location gets its own sentence. A missing id, an unknown location or any
        /// other raid location gets the generic new-location text.
        /// </summary>
        private static string GetNewRaidLocationMessage(Message message)
        {
            if (message.Body.RaidLocationId.HasValue)
            {
                RaidLocation raidLocation;
                using (var user = AppModel.ReadUserOrUseCurrent())
                {
                    // The location is read while the user guard is held; only its IsStoryLocation
                    // flag is used after the guard is released.
                    raidLocation = user.Raids.Locations.FirstOrDefault(location => (location.Id == message.Body.RaidLocationId.GetValueOrDefault()) && message.Body.RaidLocationId.HasValue);
                }
                
                if (raidLocation != null && raidLocation.IsStoryLocation)
    	        {
                    return Localizer.Instance.Localize("tools-adviserReports-MessageInfo-newStoryLocation");
	            }
            }

            return Localizer.Instance.Localize("tools-adviserReports-MessageInfo24");
        }
    }
}
