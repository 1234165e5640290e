/*
 * In fixed mines the tens digit gives the kind (0 uranium through 6 Avp money) and the units digit
 * the size (Small 1, Medium 2, Big 3, Tiny or Huge 4), so TitaniteBig is 13. Tiny is listed first
 * in each group even though it is numbered 4. Dynamic mines take 1001 to 1006, above
 * DynamicMinesStartingId = 1000, and no member is 0.
 */
namespace Assets.Core.Model.Gameplay.Locations.Mines
{
    public enum MineTypeId
	{
		UraniumTiny = 4,
		UraniumSmall = 1,
		UraniumMedium = 2,
		UraniumBig = 3,

		TitaniteTiny = 14,
		TitaniteSmall = 11,
		TitaniteMedium = 12,
		TitaniteBig = 13,

		MoneyTiny = 24,
		MoneySmall = 21,
		MoneyMedium = 22,
		MoneyBig = 23,

		GoldMoneyTiny = 34,
		GoldMoneySmall = 31,
		GoldMoneyMedium = 32,
		GoldMoneyBig = 33,

		ArtifactSmall = 41,
		ArtifactMedium = 42,
		ArtifactBig = 43,
        ArtifactHuge = 44,

        BiochipsSmall       = 51,
        BiochipsMedium      = 52,
        BiochipsBig         = 53,

        AvpMoneySmall       = 61,
        AvpMoneyMedium      = 62,
        AvpMoneyBig         = 63,
        AvpMoneyHuge        = 64,

        DynamicMinesStartingId  = 1000,

        MoneyDynamic        = 1001,
        TitaniteDynamic     = 1002,
        UraniumDynamic      = 1003,
        GoldMoneyDynamic    = 1004,
        BiochipsDynamic     = 1005,
        AvpDynamic          = 1006
	}
}
