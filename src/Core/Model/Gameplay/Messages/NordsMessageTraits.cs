/*
 * Sorts a message into a numeric group by checking two things in order: whether its header names a
 * referenced user, and then which type its body has. A referenced user always gives group 3,
 * whatever the type. Otherwise each listed type maps to 1, 2, 3, 4 or 5, and every other type gets
 * 0. The method keeps no state, so calls can come in any order.
 */
using Assets.Core.Model.Gameplay.Messages.Data;
namespace Assets.Core.Model.Gameplay.Messages
{
	public class NordsMessageTraits : IMessageTraits
	{
		public NordsMessageTraits()
		{
		}
		public int GetGroupId(Message message)
		{
			long? refUserId = message.Header.RefUserId;
			MessageTypeId typeId = message.Body.TypeId;
			int result;
			// This check runs before any type test, so a BattleResult message with a RefUserId
			// yields 3, not 1.
			if (refUserId.HasValue)
			{
				result = 3;
			}
			else
			{
				if (typeId == MessageTypeId.ReinforcmentArrived || typeId == MessageTypeId.TroopsSentBack || typeId == MessageTypeId.BattleResult || typeId == MessageTypeId.UserUnderNoviceProtection)
				{
					result = 1;
				}
				else
				{
					if (typeId == MessageTypeId.ResourcesArrived)
					{
						result = 2;
					}
					else
					{
						if (typeId == MessageTypeId.DrawingPartArrived || typeId == MessageTypeId.DrawingPartResearched || typeId == MessageTypeId.TechnologyResearched || typeId == MessageTypeId.RaidLocationAdded || typeId == MessageTypeId.TeleportationFailed || typeId == MessageTypeId.TeleportationSucceeded || typeId == MessageTypeId.TeleportationTargetHasMoved || typeId == MessageTypeId.TeleportationTargetIsInactive)
						{
							result = 4;
						}
						else
						{
							// These clan, alliance and DynamicMineResourcesArrived types return
							// the same 3 as messages with a referenced user.
							if (typeId == MessageTypeId.ClanInvited || typeId == MessageTypeId.ClanAccepted || typeId == MessageTypeId.ClanDeclined || typeId == MessageTypeId.ClanCancelled || typeId == MessageTypeId.AllianceInvited || typeId == MessageTypeId.AllianceRequestAccepted || typeId == MessageTypeId.AllianceRequestDeclined || typeId == MessageTypeId.AllianceRemoved || typeId == MessageTypeId.AllianceRankChanged || typeId == MessageTypeId.AllianceMemberAdded || typeId == MessageTypeId.AllianceMemberDeleted || typeId == MessageTypeId.AllianceMemberRankChanged || typeId == MessageTypeId.AllianceAchievementCompleted || typeId == MessageTypeId.AllianceDiplomaticStateOffered || typeId == MessageTypeId.AllianceDiplomaticStateChanged || typeId == MessageTypeId.AllianceDiplomaticStateCancelled || typeId == MessageTypeId.AllianceDiplomaticStateTermination || typeId == MessageTypeId.AllianceDiplomaticStateTerminationCancelled || typeId == MessageTypeId.AllianceDiplomaticStateTerminationConfirmed || typeId == MessageTypeId.AllianceDiplomaticStateTerminated || typeId == MessageTypeId.DynamicMineResourcesArrived)
							{
								result = 3;
							}
							else
							{
								if (typeId == MessageTypeId.VipStatusSet)
								{
									result = 5;
								}
								else
								{
									// Any type not named above lands here, including enum values
									// added later.
									result = 0;
								}
							}
						}
					}
				}
			}
			return result;
		}
	}
}
