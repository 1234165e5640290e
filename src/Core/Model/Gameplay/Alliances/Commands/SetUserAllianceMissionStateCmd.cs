/*
 * Marks a user's alliance mission as having shown its outro, both on the server and in the local
 * mission model.
 */
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Commands
{
	public class SetUserAllianceMissionStateCmd : GameCmdNoResult<SetUserAllianceMissionStateCmd.Input>
	{
		private readonly long _allianceId;
		private readonly long _missionId;

		public SetUserAllianceMissionStateCmd(long allianceId, long missionId)
		{
			_allianceId = allianceId;
			_missionId = missionId;
			// The state sent is fixed to OutroShown; this command cannot set any other state.
			Init("AllianceMission.SetUserAllianceMissionState", new Input
			{
				AllianceId = allianceId,
				MissionId = missionId,
				State = AllianceMissionState.OutroShown,
			});
		}

		protected override void OnOk()
		{
			using (UserEditGuard user = AppModel.EditUser())
			{
				AllianceMissionForUser mission = user.Alliance.Missions.GetUserAllianceMission(_allianceId, _missionId);
				// A mission missing locally is skipped without error, and no change event is
				// queued for it.
				if (mission == null) return;
				mission.State = AllianceMissionState.OutroShown;
				// The change event is queued only after the state has been updated.
				user.Alliance.Missions.OnChanged.Enqueue();
			}
		}

		public class Input
		{
			[JsonAttribute("a")]
			public long AllianceId;
			[JsonAttribute("m")]
			public long MissionId;
			[JsonAttribute("s")]
			public AllianceMissionState State;
		}
	}
}
