/*
 * Builds a "ReadAchievement" user-edit command that carries an achievement type and level. When a
 * full user refresh is applied, it queues the achievements-changed stats event and reports a
 * virality reward for that type.
 */
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Achievements
{
	public class ReadAchievementCmd : UserEditCmd <ReadAchievementCmd.Input, Void>
	{
		public ReadAchievementCmd(AchievementTypeId typeId, int level)
		{
			var cmd = "ReadAchievement";
			var input = new Input
			{
				TypeId = typeId,
				Level = level,
			};

			this.Init(cmd, input);
		}

		protected override void EditOnFullUserRefresh(UserEditGuard user, Input input, Void output)
		{
			user.Stats.OnAchievementsChanged.Enqueue();
			user.Notifications.ViralityRewardReceived(input.TypeId);
		}
		public class Input
		{
			[Json("i")]
			public AchievementTypeId TypeId;
			[Json("l")]
			public int Level;
		}
	}
}
