/*
 * Serialized pair of a VIP level and its end time.
 */
using System;
using Json;

namespace Assets.Core.Model.Gameplay.Vip.Data
{
	public class VipStateInfo
	{
		[Json("l")]
		public int Level;

		[Json("e")]
		public DateTime EndTime;
	}
}
