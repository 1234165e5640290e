using System;
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Common;
using Json;

namespace Assets.Core.Model.Gameplay.Static.Data {
	/// <summary>
	/// Cost, build time and prerequisites for one fortification upgrade level.
	/// </summary>
	public class TowerFortificationLevelInfo {
		[JsonAttribute(name: "t")]
		public Resources Price;
		/// <summary>
		/// Stored as a double, so fractional durations survive reading.
		/// </summary>
		[JsonAttribute(name: "u")]
		public double ConstructionSeconds;
		[JsonAttribute(name: "d")]
		public Dictionary<Int32, Int32> DefenceTroopsBonusByGroupId; // бонус по типу юнитов к укрепу
		[JsonAttribute(name: "r")]
		public Int32 RequiredTowerLevel; // требуемый уровень башни для возможности апгрейда
		[JsonAttribute(name: "l")]
		public Dictionary<Int32, Int32> RequiredLevelFortifications; // требуемый уровень других укрепов в башне для возможности апгрейда
	}
}
