/*
 * Serializable bonus record holding a bonus type id, a date and the reward resources.
 */
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Stats;
using Json;
using System;

namespace Assets.Core.Model.Gameplay.Stats
{
	public class Bonus
	{
		[JsonAttribute("i")]
		public int BonusTypeId;

		[JsonAttribute("d")]
		public DateTime Date;

		[JsonAttribute("r")]
		public Resources Reward;
	}
}
