/*
 * Changes an alliance member's rank. After the server accepts, it mirrors the change into the
 * user's alliance model and into the member's cached user note.
 */
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Commands
{
	public class ChangeRankCmd : AllianceCmd<ChangeRankCmd.Input>
	{
		private readonly Input _input;

		public ChangeRankCmd(long userId, AllianceMemberRankId rankId)
		{
			_input = new Input
			{
				UserId = userId,
				RankId = rankId,
			};

			Init("Alliance.ChangeRank", _input);
		}

		protected override void OnOkPartial()
		{
			using (UserEditGuard userEdit = AppModel.EditUser())
			{
				AllianceMember currentMember = userEdit.Alliance.CurrentMember;
				AllianceMember member = userEdit.Alliance.Membership.GetMember(_input.UserId);

				// Handing the Leader rank to someone else demotes the current leader to Deputy,
				// both in the member entry and in UserRankId.
				if (currentMember.RankId == AllianceMemberRankId.Leader && _input.RankId == AllianceMemberRankId.Leader)
				{
					currentMember.RankId = AllianceMemberRankId.Deputy;
					userEdit.Alliance.UserRankId = AllianceMemberRankId.Deputy;
				}
				UserNote note = AppModel.UserNotes[_input.UserId];
				note.AllianceRankId = _input.RankId;
				member.RankId = _input.RankId;
				// Ranks at or below Deputy in enum order also get CanUseAntigen. Lowering a rank
				// does not clear this flag here.
				if (_input.RankId <= AllianceMemberRankId.Deputy)
					member.CanUseAntigen = true;
				
				// A single MembersChanged event is queued after all the edits.
				userEdit.Alliance.Membership.MembersChanged.Enqueue();
			}
		}

		public class Input
		{
			[JsonAttribute("u")]
			public long UserId;
			[JsonAttribute("r")]
			public AllianceMemberRankId RankId;
		}
	}
}
