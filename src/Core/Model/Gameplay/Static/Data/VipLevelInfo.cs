using Json;

namespace Assets.Core.Model.Gameplay.Static.Data {
	/// <summary>
	/// One VIP level's threshold and bonuses, read from JSON by the one- or two-letter keys below;
	/// renaming a key stops that field from loading.
	/// </summary>
	public class VipLevelInfo {
		[JsonAttribute(name: "l")]
		public int Level; // level
		[JsonAttribute(name: "p")]
		public int PointsToGet; // Кол-во очков, нужных, чтобы получить уровень
		[JsonAttribute(name: "pl")]
		public int PointsForDayMin; // Кол-во очков в день, начисляемых за игру, минимальная граница
		[JsonAttribute(name: "pg")]
		public int PointsForDayMax; // Кол-во очков в день, начисляемых за игру, максимальная граница

		/// <summary>
		/// Production accelerations and percentage-style bonuses are doubles, while caravan
		/// capacity and the quest and robbery counts further down are whole numbers.
		/// </summary>
		[JsonAttribute(name: "u")]
		public double UraniumProductionAcceleration;
		[JsonAttribute(name: "t")]
		public double TitaniteProductionAcceleration;
		[JsonAttribute(name: "m")]
		public double CreditsProductionAcceleration;

		[JsonAttribute(name: "s")]
		public double SpeedBonus;

		[JsonAttribute(name: "f")]
		public double DynamicMineSpeedBonus; // бонус ускорения добытчика

		[JsonAttribute(name: "c")]
		public double CapacityBonus; // бонус хранилища
		[JsonAttribute(name: "a")]
		public double AttackBonus; // бонус атаки
		[JsonAttribute(name: "d")]
		public double DefenseBonus; // бонус защиты
		[JsonAttribute(name: "o")]
		public int CaravanCapacityBonus;
		[JsonAttribute(name: "i")]
		public bool DailyQuestAutoCompletionEnabled;
		[JsonAttribute(name: "e")]
		public bool AllianceQuestAutoCompletionEnabled;
		[JsonAttribute(name: "y")]
		public int DailyQuestCountBonus;
		[JsonAttribute(name: "z")]
		public int AllianceQuestCountBonus;
		[JsonAttribute(name: "w")]
		public int VipQuestCountBonus;
		[JsonAttribute(name: "b")]
		public int RobberyCountBonus;
	}
}
