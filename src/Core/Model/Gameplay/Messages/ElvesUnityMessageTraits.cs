/*
 * Turns a message's body type into the int group id that GroupCounter.GroupId counts by. Only the
 * body is read, never the header, so the read state doesn't change the group.
 */
using Assets.Core.Model.Gameplay.Messages.Data;

namespace Assets.Core.Model.Gameplay.Messages
{
    /// <summary>
    /// Sorts messages to the advisers by type: private messages (group 0, the dialogs), military,
    /// trade, diplomatic, scientific and administrative reports. A type not listed goes to the
    /// administrative adviser.
    /// </summary>
    public class ElvesUnityMessageTraits : IMessageTraits
    {
        public int GetGroupId(Message message)
        {
            // Reads Body without a null check, so a message without a body throws
            // NullReferenceException here, unlike HasBattleResultData, which tolerates it.
            switch (message.Body.TypeId)
            {
                case MessageTypeId.UserMessage:
                    // Only UserMessage lands here, so only player-to-player text goes to the
                    // dialogs.
                    return (int)AdviserTypeId.None;

                case MessageTypeId.BattleResult:
                case MessageTypeId.ReinforcmentArrived:
                case MessageTypeId.TroopsSentBack:
                case MessageTypeId.UserUnderNoviceProtection:
                case MessageTypeId.DynamicMineTargetMineCantBeAttacked:
                case MessageTypeId.AllianceCityUnitsMoveBack:
                    // Combat and troop movements; BattleResult here is also the type
                    // HasBattleResultData checks.
                    return (int)AdviserTypeId.Military;

                case MessageTypeId.ResourcesArrived:
                case MessageTypeId.DynamicMineResourcesArrived:
                case MessageTypeId.AllianceCityBuyResourcesResult:
                    // Resource deliveries, including the dynamic mine's and the alliance city's
                    // purchase result; the other dynamic-mine type, about a target that can't be
                    // attacked, goes to military instead.
                    return (int)AdviserTypeId.Trade;

                case MessageTypeId.ClanInvited:
                case MessageTypeId.ClanAccepted:
                case MessageTypeId.ClanDeclined:
                case MessageTypeId.ClanCancelled:
                case MessageTypeId.AllianceInvited:
                case MessageTypeId.AllianceRequestAccepted:
                case MessageTypeId.AllianceRequestDeclined:
                case MessageTypeId.AllianceRemoved:
                case MessageTypeId.AllianceRankChanged:
                case MessageTypeId.AllianceAchievementCompleted:
                case MessageTypeId.AllianceGlobalMessage:
                case MessageTypeId.AllianceMemberAdded:
                case MessageTypeId.AllianceMemberRankChanged:
                case MessageTypeId.AllianceMemberDeleted:
                case MessageTypeId.AllianceDiplomaticStateOffered:
                case MessageTypeId.AllianceDiplomaticStateChanged:
                case MessageTypeId.AllianceDiplomaticStateCancelled:
                case MessageTypeId.AllianceDiplomaticStateTermination:
                case MessageTypeId.AllianceDiplomaticStateTerminationCancelled:
                case MessageTypeId.AllianceDiplomaticStateTerminationConfirmed:
                case MessageTypeId.AllianceDiplomaticStateTerminated:
                case MessageTypeId.AllianceDiplomaticEventStateTerminated:
                case MessageTypeId.AllianceAcceptedHelpMessage:
                case MessageTypeId.AllianceCityCreationResult:
                case MessageTypeId.AllianceCityUpgradeStart:
                case MessageTypeId.AllianceCityTechnologyUpgradeStart:
                case MessageTypeId.AllianceCityTeleportationResult:
                case MessageTypeId.AllianceCitiesEnabled:
                case MessageTypeId.AllianceCityDeleted:
                    // Clan, alliance membership, diplomacy and most alliance-city events;
                    // AllianceCityUnitsMoveBack is military and AllianceCityBuyResourcesResult
                    // trade, not diplomatic.
                    return (int)AdviserTypeId.Diplomatic;

                case MessageTypeId.TechnologyResearched:
                case MessageTypeId.DrawingPartResearched:
                case MessageTypeId.DrawingPartArrived:
                case MessageTypeId.RaidLocationAdded:
                case MessageTypeId.TeleportationSucceeded:
                case MessageTypeId.TeleportationFailed:
                case MessageTypeId.TeleportationTargetHasMoved:
                case MessageTypeId.TeleportationTargetIsInactive:
                    // Research, drawing parts, raid locations and all four teleportation outcomes;
                    // AllianceCityTeleportationResult is diplomatic, not scientific.
                    return (int)AdviserTypeId.Scientific;

                default:
                    // Any MessageTypeId not listed in a case above falls here, so a type meant for
                    // another adviser must be added to that adviser's cases.
                    return (int)AdviserTypeId.Administrative;
            }
        }
    }
}
