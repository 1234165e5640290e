/*
 * Defines the numeric building type ids used across gameplay code, groups of those ids for walls,
 * gates, towers, turrets and detectors, and the classes that configuration data is read into for
 * buildings, drawings, gems, graphics, inventory items, saleable objects and technologies. Each
 * data class maps its fields to short JSON keys through Json.JsonAttribute, and a key is unique
 * only within its own class, so "l" or "b" name different fields in different classes. Leveled
 * types keep one entry per level in a LevelInfos array, read through
 * LeveledTypeInfoExtensions.GetLevelInfo with 1-based levels. Graphics keep a dictionary keyed by
 * level, which GraphicsTypeInfoExtension.GetLevelInfo searches with a fallback to the nearest
 * lower level. MovingUnitCount is the one type here that changes its own state, summing counts in
 * place.
 */
using System.Collections.Generic;

namespace Assets.Core.Model.Gameplay.Common.SceneObjectTypes
{
	/// <summary>
	/// Ids are plain int constants rather than an enum, so they compare directly with integer type
	/// ids from data and can serve as switch case labels. Numeric order does not follow declaration
	/// order: HousingEstateOre is 197 and CyborgLaboratory is 600. Code therefore must not treat a
	/// numeric range as one building family.
	/// </summary>
	public static class BuildingTypeId
	{
		public const int BuildingIdSenate = 100;

		public const int BuildingIdConsulate = 101;

		public const int BuildingIdUraniumMine = 102;

		public const int BuildingIdUraniumPreparationFactory = 103;

		public const int BuildingIdTitaniumShaft = 104;

		public const int BuildingIdMetallurgicalComplex = 105;

		public const int BuildingIdHousingEstate = 106;

		public const int BuildingIdHousingEstateOre = 197;

		public const int BuildingIdFinancialCorporation = 107;

		public const int BuildingIdWarehouse = 108;

		public const int BuildingIdBank = 109;

		public const int BuildingIdCommandCenter = 110;

		public const int BuildingIdParade = 111;

		public const int BuildingIdBarracks = 112;

		public const int BuildingIdQuarters = 113;

		public const int BuildingIdMotorizedInfantryFactory = 114;

		public const int BuildingIdArmouredUnitsFactory = 115;

		public const int BuildingIdArtillerySystemsCenter = 116;

		public const int BuildingIdArtillerySystemsCenterAdv = 117;

		public const int BuildingIdAirbase = 118;

		public const int BuildingIdAerospaceComplex = 119;

		public const int BuildingIdBlackMarket = 120;

		public const int BuildingIdCyborgLaboratory = 600;

		public const int BuildingIdDetectors = 121;

		public const int BuildingIdGunTurrets = 122;

		public const int BuildingIdMissileTurrets = 123;

		public const int BuildingIdTradeGate = 124;

		public const int BuildingIdChamberOfCommerce = 125;

		public const int BuildingIdTransportService = 126;

		public const int BuildingIdResearchCenter = 127;

		public const int BuildingIdDetectors2 = 128;

		public const int BuildingIdDetectors3 = 129;

		public const int BuildingIdDetectors4 = 130;

		/// <summary>
		/// The fifth detector grade is 145, not 131, because 131 to 136 already hold gun and
		/// missile turret grades 2 to 4. The same holds for GunTurrets5 at 146 and MissileTurrets5
		/// at 147. A grade cannot be derived from an id by adding an offset to grade 1.
		/// </summary>
		public const int BuildingIdDetectors5 = 145;

		public const int BuildingIdGunTurrets2 = 131;

		public const int BuildingIdGunTurrets3 = 132;

		public const int BuildingIdGunTurrets4 = 133;

		public const int BuildingIdGunTurrets5 = 146;

		public const int BuildingIdMissileTurrets2 = 134;

		public const int BuildingIdMissileTurrets3 = 135;

		public const int BuildingIdMissileTurrets4 = 136;

		public const int BuildingIdMissileTurrets5 = 147;

		public const int BuildingIdIndustrialSyndicate = 137;

		public const int BuildingIdIndustrialRadar = 138;

		public const int BuildingIdArsenal = 139;

		public const int BuildingIdTechnologiesStation = 140;

		public const int BuildingIdDefensiveUnits = 141;

		public const int BuildingIdSpecialForcesUnits = 142;

		public const int BuildingIdPlutoniumWarehouse = 143;

		public const int BuildingIdSkillPointCenter = 144;

		public const int BuildingIdIncubator = 148;

		public const int BuildingIdBioreactor = 149;

		public const int BuildingIdBunker = 150;

		public const int BuildingIdGemsLab = 151;

		public const int BuildingIdHospital = 152;

		public const int BuildingIdMainHospital = 156;

		public const int BuildingIdUraniumOre = 198;

		public const int BuildingIdTitaniumOre = 199;

		/// <summary>
		/// Wall ids come in triples per level: wall, tower, gate. For levels 1 to 4 the wall id is
		/// 200 + 3·(n−1); for example, level 3 gives 206, 207 and 208. The blue level-4 triple at
		/// 212 to 214 pushes level 5 to 215 to 217, so the formula does not hold past level 4.
		/// </summary>
		public const int BuildingIdWallLevel1 = 200;

		public const int BuildingIdWallLevel1Tower = 201;

		public const int BuildingIdWallLevel1Gate = 202;

		public const int BuildingIdWallLevel2 = 203;

		public const int BuildingIdWallLevel2Tower = 204;

		public const int BuildingIdWallLevel2Gate = 205;

		public const int BuildingIdWallLevel3 = 206;

		public const int BuildingIdWallLevel3Tower = 207;

		public const int BuildingIdWallLevel3Gate = 208;

		public const int BuildingIdWallLevel4 = 209;

		public const int BuildingIdWallLevel4Tower = 210;

		public const int BuildingIdWallLevel4Gate = 211;

		public const int BuildingIdWallLevel4Blue = 212;

		public const int BuildingIdWallLevel4TowerBlue = 213;

		public const int BuildingIdWallLevel4GateBlue = 214;

		public const int BuildingIdWallLevel5 = 215;

		public const int BuildingIdWallLevel5Tower = 216;

		public const int BuildingIdWallLevel5Gate = 217;

		/// <summary>
		/// Decor objects 001 to 038 run contiguously from 280 to 317, so id = 279 + number. For
		/// example, DecorObject010 is 289 and DecorObject038 is 317.
		/// </summary>
		public const int BuildingIdDecorObject001 = 280;

		public const int BuildingIdDecorObject002 = 281;

		public const int BuildingIdDecorObject003 = 282;

		public const int BuildingIdDecorObject004 = 283;

		public const int BuildingIdDecorObject005 = 284;

		public const int BuildingIdDecorObject006 = 285;

		public const int BuildingIdDecorObject007 = 286;

		public const int BuildingIdDecorObject008 = 287;

		public const int BuildingIdDecorObject009 = 288;

		public const int BuildingIdDecorObject010 = 289;

		public const int BuildingIdDecorObject011 = 290;

		public const int BuildingIdDecorObject012 = 291;

		public const int BuildingIdDecorObject013 = 292;

		public const int BuildingIdDecorObject014 = 293;

		public const int BuildingIdDecorObject015 = 294;

		public const int BuildingIdDecorObject016 = 295;

		public const int BuildingIdDecorObject017 = 296;

		public const int BuildingIdDecorObject018 = 297;

		public const int BuildingIdDecorObject019 = 298;

		public const int BuildingIdDecorObject020 = 299;

		public const int BuildingIdDecorObject021 = 300;

		public const int BuildingIdDecorObject022 = 301;

		public const int BuildingIdDecorObject023 = 302;

		public const int BuildingIdDecorObject024 = 303;

		public const int BuildingIdDecorObject025 = 304;

		public const int BuildingIdDecorObject026 = 305;

		public const int BuildingIdDecorObject027 = 306;

		public const int BuildingIdDecorObject028 = 307;

		public const int BuildingIdDecorObject029 = 308;

		public const int BuildingIdDecorObject030 = 309;

		public const int BuildingIdDecorObject031 = 310;

		public const int BuildingIdDecorObject032 = 311;

		public const int BuildingIdDecorObject033 = 312;

		public const int BuildingIdDecorObject034 = 313;

		public const int BuildingIdDecorObject035 = 314;

		public const int BuildingIdDecorObject036 = 315;

		public const int BuildingIdDecorObject037 = 316;

		public const int BuildingIdDecorObject038 = 317;

		public const int BuildingIdBarrel1 = 405;

		public const int BuildingIdBarrel2 = 406;

		public const int BuildingIdAntiTank = 407;

		public const int BuildingIdLampPost = 408;

		public const int BuildingIdLights = 409;

		public const int BuildingIdProjector = 410;

		public const int BuildingIdTurnpike = 411;

		public const int BuildingIdBox1 = 412;

		public const int BuildingIdBox2 = 413;

		public const int BuildingIdBox3 = 414;

		public const int BuildingIdBarrel3 = 415;

		public const int BuildingIdBarrel4 = 416;

		public const int BuildingId2011May9_Fire = 417;

		public const int BuildingId2011May9_Flag = 418;

		public const int BuildingId2011May9_StatueGold = 419;

		public const int BuildingId2011May9_StatueSilver = 420;

		public const int BuildingId2011May9_Tank = 421;

		public const int BuildingIdRoad01 = 500;

		public const int BuildingIdRoad02 = 501;

		public const int BuildingIdRobot1 = 506;

		public const int BuildingIdRobot2 = 507;

		public const int BuildingIdRobot3 = 508;

		public const int BuildingIdCyborgBarrel = 509;

		public const int BuildingIdRobot21 = 510;

		public const int BuildingIdRobot22 = 511;

		public const int BuildingIdRobot23 = 512;

		public const int BuildingIdUkraineFlagId = 601;

		public const int BuildingIdBelarusFlagId = 602;

		public const int BuildingIdRussiaFlagId = 603;

		public const int BuildingIdGreatBritainFlagId = 604;

		public const int BuildingIdUsaFlagId = 605;

		public const int BuildingIdCanadaFlagId = 606;

		public const int BuildingIdChinaFlagId = 607;

		public const int BuildingIdConfederationFlagId = 608;

		public const int BuildingIdGermanyFlagId = 609;

		public const int BuildingIdMutantFlagId = 610;

		public const int BuildingIdItalyFlagId = 611;

		public const int BuildingIdSouthKoreaFlagId = 612;

		public const int BuildingIdFranceFlagId = 613;

		public const int BuildingIdJollyRogerFlagId = 614;

		public const int BuildingIdWastelandFlagId = 615;

		public const int BuildingIdSpainFlagId = 616;

		public const int BuildingIdTurkeyFlagId = 617;

		public const int BuildingIdAustraliaFlagId = 618;

		public const int BuildingIdScotlandFlagId = 619;

		public const int BuildingIdNorthernIrelandFlagId = 620;

		public const int BuildingIdKazakhstanFlagId = 621;

		public const int BuildingIdIrishFlagId = 622;

		public const int BuildingIdMexicoFlagId = 623;

		public const int BuildingIdSwedenFlagId = 624;

		public const int BuildingIdAzerbaijanFlagId = 625;

		public const int BuildingIdIndonesiaFlagId = 626;

		public const int BuildingIdGeorgiaFlagId = 627;

		public const int BuildingIdPortugalFlagId = 628;

		public const int BuildingIdFinnishFlagId = 629;

		public const int BuildingIdEgyptFlagId = 630;

		public const int BuildingIdDutchFlagId = 631;

		public const int BuildingIdDenmarkFlagId = 632;

		public const int BuildingIdBulgaryFlagId = 633;

		public const int BuildingIdBrazilFlagId = 634;

		public const int BuildingIdNewZealandFlagId = 635;

		public const int BuildingIdPhilippinesFlagId = 636;

		public const int BuildingIdArmeniaFlagId = 637;

		public const int BuildingIdPolandFlagId = 638;

		/// <summary>
		/// Sculpture3 is 703, and no constant here uses 702.
		/// </summary>
		public const int BuildingIdSculpture1 = 700;

		public const int BuildingIdSculpture2 = 701;

		public const int BuildingIdSculpture3 = 703;

		public const int BuildingIdDecorSoldier1 = 704;

		public const int BuildingIdDecorSoldier2 = 705;

		public const int BuildingIdGibbet = 706;

		public const int BuildingIdCyborgHell = 707;

		public const int BuildingIdCyborgPumpkin = 708;

		public const int BuildingIdStalker = 709;

		public const int BuildingIdCyberdog = 710;

		public const int BuildingIdDogStuff = 711;

		public const int BuildingIdCar1 = 712;

		public const int BuildingIdCar2 = 713;

		public const int BuildingIdCar3 = 714;

		public const int BuildingIdCar4 = 715;

		public const int BuildingIdWallDecor1 = 716;

		public const int BuildingIdWallDecor2 = 717;

		public const int BuildingIdTowerDecor = 718;

		public const int BuildingIdNY1ChristmasTreeStandard = 719;

		public const int BuildingIdNY2ChristmasTreeRadioactive = 720;

		public const int BuildingIdNY3MajorClaus = 721;

		/// <summary>
		/// The two Valkyrie constants share a prefix but are not adjacent: 722 and 725, with
		/// NY6Yeti at 724. No constant here uses 723.
		/// </summary>
		public const int BuildingIdNY7ChristmasValkyrie1 = 722;

		public const int BuildingIdNY6Yeti = 724;

		public const int BuildingIdNY7ChristmasValkyrie2 = 725;

		public const int BuildingIdNY8Class2GIFTBox = 726;

		public const int BuildingIdNY9AuroraOstentatious = 727;

		public const int BuildingIdNY10Fireworks = 728;

		public const int BuildingIdNY11MemorialFireworks = 729;

		public const int BuildingIdNYSnowman = 730;

		public const int BuildingIdNYDeer = 731;

		public const int BuildingIdNYSledge = 732;

		public const int BuildingIdNYRobot1 = 733;

		public const int BuildingIdNYRobot2 = 734;

		public const int BuildingId2012StValentines1 = 735;

		public const int BuildingId2012StValentines2 = 736;

		public const int BuildingId2012StValentines3 = 737;

		public const int BuildingId2012StValentines4 = 738;

		public const int BuildingId2012Feb23Bomb = 739;

		public const int BuildingId2012Feb23Hologram = 740;

		public const int BuildingId2012Feb23Transformer = 741;

		public const int BuildingId2012Feb23Gun = 742;

		public const int BuildingIdFailureToEmitters = 743;

		public const int BuildingId2013StValentines1 = 744;

		public const int BuildingId2013StValentines2 = 745;

		public const int BuildingId2013StValentines3 = 746;

		public const int BuildingId2013StValentines4 = 747;

		public const int BuildingIdNY14Decor1 = 755;

		public const int BuildingIdNY14Decor2 = 756;

		public const int BuildingIdNY14Decor3 = 757;

		public const int BuildingIdNY14Decor4 = 758;

		public const int BuildingIdNY14Decor5 = 759;

		public const int BuildingIdNY14Decor6 = 760;

		public const int BuildingIdNY14Decor7 = 761;

		public const int BuildingIdNY14Decor8 = 762;

		public const int BuildingIdExtractorRig = 800;

		public const int BuildingIdWomanStatue = 801;

		public const int BuildingIdRepairingRobot = 802;

		public const int BuildingIdLogisticsCenter = 850;

		public const int BuildingIdDragon = 1000;

		/// <summary>
		/// These three values are counts, not type ids, even though they sit in this class. They
		/// must not be tested against building ids or added to the id arrays below.
		/// </summary>
		public const int MutagenBarrelsLimit = 22;

		public const int RobotLimitCont = 10;

		public const int HeligetRobotLimitCont = 6;

		/// <summary>
		/// Each id group repeats its constants as literals instead of referring to them, so
		/// changing a constant above leaves the matching array entry unchanged. This array holds
		/// the wall ids of levels 1, 2, 3, 4, the blue level 4 and level 5, in that order.
		/// </summary>
		public static readonly int[] BuildingIdsWalls = new int[6]
		{
			200,
			203,
			206,
			209,
			212,
			215
		};

		/// <summary>
		/// Gate ids follow the same order as BuildingIdsWalls, so the same index picks the wall and
		/// the gate of one level set. For example, index 4 gives 212 and 214, the blue level 4.
		/// </summary>
		public static readonly int[] BuildingIdsGates = new int[6]
		{
			202,
			205,
			208,
			211,
			214,
			217
		};

		/// <summary>
		/// Gun turret grades 1 to 5 in grade order: 122, then 131 to 133, then 146. The missile
		/// turret and detector arrays below follow the same grade order.
		/// </summary>
		public static readonly int[] BuildingIdsTurrets = new int[5]
		{
			122,
			131,
			132,
			133,
			146
		};

		public static readonly int[] BuildingIdsMissileTurrets = new int[5]
		{
			123,
			134,
			135,
			136,
			147
		};

		public static readonly int[] BuildingIdsDetectors = new int[5]
		{
			121,
			128,
			129,
			130,
			145
		};

		/// <summary>
		/// Tower ids are in the same order as BuildingIdsWalls and BuildingIdsGates, so each index
		/// names one wall level set across all three arrays.
		/// </summary>
		public static readonly int[] BuildingIdsTowers = new int[6]
		{
			201,
			204,
			207,
			210,
			213,
			216
		};

		/// <summary>
		/// Static field initializers run in textual order, so this line must stay below
		/// BuildingIdsTurrets and BuildingIdsMissileTurrets. If it moved above them, Concat would
		/// receive null and the type initializer would throw. The result is a new ten-entry array:
		/// the five gun turret ids followed by the five missile turret ids.
		/// </summary>
		public static readonly int[] BuildingIdsGunMissileTurrets = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(BuildingIdsTurrets, BuildingIdsMissileTurrets));

		/// <summary>
		/// The same ordering rule applies here. The array holds the five gun turret ids followed by
		/// the five detector ids. ToArray builds new storage, so neither combined array shares
		/// entries with the arrays it was made from.
		/// </summary>
		public static readonly int[] BuildingIdsGunTurretsDetectors = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(BuildingIdsTurrets, BuildingIdsDetectors));
	}
}
namespace Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info
{
	/// <summary>
	/// Static description of one building type, with its per-level data in LevelInfos. The Is...
	/// properties classify the type only by GroupId, except IsMine, which also reads SlotKind.
	/// </summary>
	public class BuildingTypeInfo : ILeveledTypeInfo<BuildingLevelInfo>
	{
		[Json.JsonAttribute("g")]
		public BuildingGroupId GroupId;

		/// <summary>
		/// Nullable, so a type with no defensive kind can be told apart from one whose kind is the
		/// enum's default value.
		/// </summary>
		[Json.JsonAttribute("k")]
		public DefensiveKind? DefensiveKind;

		/// <summary>
		/// Null when the type has no slot kind; IsMine then returns false.
		/// </summary>
		[Json.JsonAttribute("s")]
		public SlotKindId? SlotKind;

		[Json.JsonAttribute("h")]
		public int Height;

		[Json.JsonAttribute("b")]
		public bool CanBeBroken;

		[Json.JsonAttribute("r")]
		public bool CanRepair;

		[Json.JsonAttribute("o")]
		public bool CanRepairedByOwnerOnly;

		[Json.JsonAttribute("d")]
		public bool CanBeDeleted;

		[Json.JsonAttribute("n")]
		public bool BoostIsNotAllowed;

		[Json.JsonAttribute("c")]
		public bool CancelIsNotAllowed;

		[Json.JsonAttribute("l")]
		public bool NotApplyBonusForBuilding;

		/// <summary>
		/// Holds one entry per level, with index 0 for level 1. Read it through GetLevelInfo, which
		/// returns null for a level outside 1 to Length.
		/// </summary>
		[Json.JsonAttribute("lc")]
		public BuildingLevelInfo[] LevelInfos
		{
			get;
			set;
		}

		/// <summary>
		/// Exactly four groups count as functional: General, Military, Resource and BlackMarket.
		/// Any other group, including Administrative, Defensive and every decor group, gives false.
		/// </summary>
		public bool IsFunctional => GroupId == BuildingGroupId.General || GroupId == BuildingGroupId.Military || GroupId == BuildingGroupId.Resource || GroupId == BuildingGroupId.BlackMarket;


		public bool IsMilitary => GroupId == BuildingGroupId.Military;


		public bool IsResource => GroupId == BuildingGroupId.Resource;


		/// <summary>
		/// True only for a Resource-group type whose slot kind is ResourceCredits, ResourceTitanium
		/// or ResourceUranium. For example, a Resource type with a null SlotKind gives false, and
		/// so does a Military type with ResourceUranium.
		/// </summary>
		public bool IsMine
		{
			get
			{
				// SlotKind.Value throws InvalidOperationException on null. The short-circuit ||
				// returns before that read whenever the group test or the HasValue test fails.
				if (!IsResource || !SlotKind.HasValue)
				{
					return false;
				}
				SlotKindId slotKind = SlotKind.Value;
				return slotKind == SlotKindId.ResourceCredits || slotKind == SlotKindId.ResourceTitanium || slotKind == SlotKindId.ResourceUranium;
			}
		}

		public bool IsAdministrative => GroupId == BuildingGroupId.Administrative;


		public bool IsDefensive => GroupId == BuildingGroupId.Defensive;


		/// <summary>
		/// True for any of the four decor groups. None of them is in IsFunctional's list, so a type
		/// is never both decor and functional.
		/// </summary>
		public bool IsDecor => GroupId == BuildingGroupId.DecorForLand || GroupId == BuildingGroupId.DecorForSector || GroupId == BuildingGroupId.DecorForSectorAndWalls || GroupId == BuildingGroupId.DecorForWalls;
	}

	/// <summary>
	/// Data for one level of a building type. Optional effects are nullable or reference types, so
	/// null marks an effect the level leaves unset. Plain int and double fields stay 0 unless data
	/// sets them.
	/// </summary>
	public class BuildingLevelInfo
	{
		[Json.JsonAttribute("r")]
		public Resources Resources;

		[Json.JsonAttribute("p")]
		public Resources ProtectedResources;

		[Json.JsonAttribute("s")]
		public Resources StorageLimit;

		[Json.JsonAttribute("l")]
		public Resources LocalStorageLimit;

		[Json.JsonAttribute("a")]
		public Resources MiningAcceleration;

		[Json.JsonAttribute("k")]
		public double ConsumptionBonusPercent;

		/// <summary>
		/// Consumption bonuses keyed by troops type, beside the one for all troops above.
		/// </summary>
		[Json.JsonAttribute("ks")]
		public Dictionary<int, double> ConsumptionBonusPercents;

		[Json.JsonAttribute("dm")]
		public Resources DynamicResourceMiningSpeedBonusPercent;

		/// <summary>
		/// These four dictionaries map an int key to an int bonus. A null dictionary and an empty
		/// one are different states, so readers must check for null before indexing.
		/// </summary>
		[Json.JsonAttribute("ab")]
		public Dictionary<int, int> TroopsAttackBonus;

		[Json.JsonAttribute("db")]
		public Dictionary<int, int> TroopsDefBonus;

		[Json.JsonAttribute("sb")]
		public Dictionary<int, int> TroopsMoveSpeedBonus;

		[Json.JsonAttribute("b")]
		public Dictionary<int, int> TroopsAcceleration;

		/// <summary>
		/// Nullable ints let a level state zero explicitly, which is distinct from not stating the
		/// value at all.
		/// </summary>
		[Json.JsonAttribute("c")]
		public int? BuildingAcceleration;

		[Json.JsonAttribute("d")]
		public int? ResearchAcceleration;

		[Json.JsonAttribute("e")]
		public int? NumberOfAllies;

		[Json.JsonAttribute("f")]
		public int? CaravanQuantity;

		[Json.JsonAttribute("g")]
		public int? CaravanCapacityPercent;

		[Json.JsonAttribute("h")]
		public int? CaravanSpeed;

		[Json.JsonAttribute("rr")]
		public int? MineRadarRadius;

		[Json.JsonAttribute("w")]
		public int? TroopsTypeId;

		[Json.JsonAttribute("x")]
		public int? DefenceBonusPoints;

		[Json.JsonAttribute("y")]
		public int? DefenceIntelligencePoints;

		[Json.JsonAttribute("z")]
		public int? CyborgsPerDay;

		/// <summary>
		/// Stored as long seconds, like the construction and destruction times in
		/// SaleableLevelInfo.
		/// </summary>
		[Json.JsonAttribute("t")]
		public long? RepairSeconds;

		[Json.JsonAttribute("i")]
		public int? GemCraftLevelLimit;

		[Json.JsonAttribute("u")]
		public double? FreeLossesResurrectionPercentAttack;

		[Json.JsonAttribute("ud")]
		public double? FreeLossesResurrectionPercentDefence;

		[Json.JsonAttribute("pl")]
		public double? FreeLossesPowerLimit;

		[Json.JsonAttribute("m")]
		public int RobberyCountBonus;

		/// <summary>
		/// The troop queue limits use different value types: double for hours in this dictionary,
		/// long for counts and order sizes in the next two.
		/// </summary>
		[Json.JsonAttribute("j")]
		public Dictionary<int, double> TroopsQueueHoursLimit;

		[Json.JsonAttribute("n")]
		public Dictionary<int, long> TroopsQueueCountLimit;

		[Json.JsonAttribute("to")]
		public Dictionary<int, long> TroopsOrderSizeLimit;

		[Json.JsonAttribute("tb")]
		public Dictionary<int, double> TroopsMovedToBunkerAfterFinished;

		[Json.JsonAttribute("mh")]
		public int AllianceHelpMaxMembersAbleToRespond;

		[Json.JsonAttribute("ms")]
		public int AllianceHelpMaxConstructionBoostSeconds;

		[Json.JsonAttribute("v")]
		public bool IsAdditionalLevel;

		/// <summary>
		/// Per-slot requirements keyed by an int. Each entry gives the user level held in
		/// BuildingLevelRequirements.
		/// </summary>
		[Json.JsonAttribute("q")]
		public Dictionary<int, BuildingLevelRequirements> RequirementsBySlot;

		[Json.JsonAttribute("o")]
		public bool IsAllowHideTroops;

		/// <summary>
		/// Nullable long, so an unset limit differs from a limit of 0.
		/// </summary>
		[Json.JsonAttribute("oh")]
		public long? MaxHideTroopsPower;
	}

	public class BuildingLevelRequirements
	{
		[Json.JsonAttribute("l")]
		public int UserLevel;
	}

	/// <summary>
	/// Trade data for a drawing: its part count, a sell coefficient, a price per part, and a
	/// nullable trade block flag whose null state differs from false.
	/// </summary>
	public class DrawingTypeInfo
	{
		[Json.JsonAttribute("p")]
		public int PartsCount;

		[Json.JsonAttribute("s")]
		public double MiningPerHourSellKoeff;

		[Json.JsonAttribute("c")]
		public Resources PricePerPart;

		[Json.JsonAttribute("b")]
		public bool? IsBlockedForTrade;
	}

	/// <summary>
	/// The private setter stops code outside this class from replacing the level array, though the
	/// array's elements can still be changed.
	/// </summary>
	public class GemTypeInfo : ILeveledTypeInfo<GemLevelInfo>
	{
		[Json.JsonAttribute("a")]
		public List<int> AffectedTypes;

		[Json.JsonAttribute("li")]
		public GemLevelInfo[] LevelInfos
		{
			get;
			private set;
		}
	}

	public class GemLevelInfo
	{
		[Json.JsonAttribute("b")]
		public GemBonus Bonus;
	}

	/// <summary>
	/// A flat bonus record holding one attack value and a separate defence value for each of
	/// infantry, armoured, artillery and aerospace.
	/// </summary>
	public class GemBonus
	{
		[Json.JsonAttribute("a")]
		public double AttackBonus;

		[Json.JsonAttribute("i")]
		public double DefenceInfantryBonus;

		[Json.JsonAttribute("r")]
		public double DefenceArmouredBonus;

		[Json.JsonAttribute("t")]
		public double DefenceArtilleryBonus;

		[Json.JsonAttribute("s")]
		public double DefenceAerospaceBonus;
	}

	/// <summary>
	/// Pairs a gem type id with a level. Both are plain ints with no range check here.
	/// </summary>
	public class ActiveGem
	{
		[Json.JsonAttribute("t")]
		public int GemTypeId;

		[Json.JsonAttribute("l")]
		public int Level;
	}

	/// <summary>
	/// Graphics for one type: asset urls, an X and Y position, optional size and shop weight, and
	/// per-level frames looked up through GraphicsTypeInfoExtension.GetLevelInfo.
	/// </summary>
	public class GraphicsTypeInfo
	{
		[Json.JsonAttribute("u")]
		public string Url;

		[Json.JsonAttribute("p")]
		public string PreviewUrl;

		[Json.JsonAttribute("x")]
		public int X;

		[Json.JsonAttribute("y")]
		public int Y;

		[Json.JsonAttribute("sx")]
		public int? SizeX;

		[Json.JsonAttribute("sy")]
		public int? SizeY;

		[Json.JsonAttribute("sw")]
		public int? ShopWeight;

		/// <summary>
		/// Keys are levels and need not be contiguous. A level without its own key is served by the
		/// nearest lower key, as GetLevelInfo describes.
		/// </summary>
		[Json.JsonAttribute("li")]
		public Dictionary<int, GraphicsLevelInfo> LevelDictionary;
	}

	/// <summary>
	/// Frame data for one level. Both offset pairs are nullable, so an unset offset differs from an
	/// offset of 0.
	/// </summary>
	public class GraphicsLevelInfo
	{
		[Json.JsonAttribute("u")]
		public string FrameName;

		[Json.JsonAttribute("p")]
		public string AtlasName;

		[Json.JsonAttribute("ox")]
		public int? OffsetX;

		[Json.JsonAttribute("oy")]
		public int? OffsetY;

		[Json.JsonAttribute("bx")]
		public int? BrokenOffsetX;

		[Json.JsonAttribute("by")]
		public int? BrokenOffsetY;

		[Json.JsonAttribute("l")]
		public bool IsLocked;
	}

	public static class GraphicsTypeInfoExtension
	{
		/// <summary>
		/// Lookup by exact level first. When there is no entry for that level, the entry with the
		/// largest key not above the level is used. If every key is above the level, the smallest
		/// key is used. Example: with keys {1, 5, 10}, level 7 gives 5, level 12 gives 10, and
		/// level 0 gives 1. A null dictionary gives null. An empty dictionary throws at levels[0].
		/// </summary>
		public static GraphicsLevelInfo GetLevelInfo(this GraphicsTypeInfo info, int level)
		{
			// A missing dictionary yields null rather than an exception, so callers must handle a
			// null result.
			if (info.LevelDictionary == null)
			{
				return null;
			}
			GraphicsLevelInfo value;
			// An exact match returns without copying or sorting the keys; only misses pay for that
			// work.
			if (info.LevelDictionary.TryGetValue(level, out value))
			{
				return value;
			}
			List<int> levels = System.Linq.Enumerable.ToList(info.LevelDictionary.Keys);
			// Dictionary key order is unspecified, so the copied keys are sorted ascending. The
			// loop below depends on that order.
			levels.Sort();
			// Starts from the smallest key, which remains the answer when every key is above
			// level.
			int foundLevel = levels[0];
			// The loop never breaks. Because keys ascend, each key at or below level overwrites
			// the previous choice, so the last one kept is the largest. Trace with keys {1, 5, 10}
			// and level 7: start at 1, key 5 is at most 7 so the choice becomes 5, key 10 exceeds
			// 7 so it stays 5.
			for (int i = 1; i < levels.Count; i++)
			{
				if (level >= levels[i])
				{
					foundLevel = levels[i];
				}
			}
			// foundLevel always comes from the dictionary's own keys, so this indexer cannot throw
			// KeyNotFoundException.
			return info.LevelDictionary[foundLevel];
		}
	}

	public static class LeveledTypeInfoExtensions
	{
		/// <summary>
		/// Converts a 1-based level to an array index. With three entries, level 1 reads index 0
		/// and level 3 reads index 2, while 0, negative levels or 4 return null. LevelInfos must
		/// not be null, because its Length is read first. The class constraint on T is what allows
		/// the null return.
		/// </summary>
		public static T GetLevelInfo<T>(this ILeveledTypeInfo<T> info, int level) where T : class
		{
			if (level < 1 || level > info.LevelInfos.Length)
			{
				return null;
			}
			return info.LevelInfos[level - 1];
		}
	}

	/// <summary>
	/// An item type with a rareness, a group, and the troops it affects, either by type id or by
	/// group. Each base bonus range has a required minimum and an optional maximum.
	/// </summary>
	public class InventoryItemTypeInfo : ILeveledTypeInfo<InventoryItemLevelInfo>
	{
		[Json.JsonAttribute("r")]
		public InventoryItemRareness Rareness;

		[Json.JsonAttribute("g")]
		public InventoryItemGroup Group;

		[Json.JsonAttribute("a")]
		public List<int> AffectedTroopsTypeIds;

		[Json.JsonAttribute("f")]
		public List<int> AffectedTroopsGroups;

		[Json.JsonAttribute("rs")]
		public int? RequiredTier;

		[Json.JsonAttribute("m")]
		public int? RequiredRaidLocationMinLevel;

		[Json.JsonAttribute("ma")]
		public double MinBaseAttackBonus;

		[Json.JsonAttribute("mx")]
		public double? MaxBaseAttackBonus;

		[Json.JsonAttribute("md")]
		public double MinBaseDefenseBonus;

		[Json.JsonAttribute("xd")]
		public double? MaxBaseDefenseBonus;

		[Json.JsonAttribute("li")]
		public InventoryItemLevelInfo[] LevelInfos
		{
			get;
			set;
		}
	}

	public class InventoryItemLevelInfo
	{
		[Json.JsonAttribute("a")]
		public double AttackBonus;

		[Json.JsonAttribute("d")]
		public double DefenseBonus;

		[Json.JsonAttribute("sb")]
		public double PowderDustAmount;
	}

	public class SaleableTypeInfo : ILeveledTypeInfo<SaleableLevelInfo>
	{
		/// <summary>
		/// The initializer sets int.MaxValue, and that value stays unless data overwrites it, which
		/// leaves no practical cap.
		/// </summary>
		[Json.JsonAttribute("l")]
		public int Limit = int.MaxValue;

		/// <summary>
		/// Prerequisites appear both here for the whole type and in each SaleableLevelInfo for a
		/// single level.
		/// </summary>
		[Json.JsonAttribute("ro")]
		public RequiredObject[] RequiredObjects;

		[Json.JsonAttribute("m")]
		public bool RequiresAllExistingMaxLevel;

		[Json.JsonAttribute("lc")]
		public SaleableLevelInfo[] LevelInfos
		{
			get;
			set;
		}

		/// <summary>
		/// A null LevelInfos gives 0 instead of throwing. GetLevelInfo, by contrast, reads Length
		/// without a null check.
		/// </summary>
		public int LevelsCount
		{
			get
			{
				int result;
				if (LevelInfos != null)
				{
					result = LevelInfos.Length;
				}
				else
				{
					result = 0;
				}
				return result;
			}
		}
	}

	/// <summary>
	/// Prices, durations and unlock conditions for one level. Durations are long seconds, and
	/// RequiredUserLevel is null when the level sets no user level.
	/// </summary>
	public class SaleableLevelInfo
	{
		[Json.JsonAttribute("p")]
		public Resources Price;

		[Json.JsonAttribute("n")]
		public Resources InstantPrice;

		[Json.JsonAttribute("b")]
		public int ConstructionBlockPrice;

		[Json.JsonAttribute("u")]
		public double DustPrice;

		[Json.JsonAttribute("c")]
		public long ConstructionSeconds;

		[Json.JsonAttribute("d")]
		public long DestructionSeconds;

		[Json.JsonAttribute("l")]
		public int? RequiredUserLevel;

		[Json.JsonAttribute("m")]
		public double AvailableAfterRegistrationHours;

		[Json.JsonAttribute("ro")]
		public RequiredObject[] RequiredObjects;

		[Json.JsonAttribute("a")]
		public bool IsAdditionalLevel;
	}

	/// <summary>
	/// One prerequisite: its RequiredType kind, a type id, a level and a count. All three numbers
	/// default to 0 when unset.
	/// </summary>
	public class RequiredObject
	{
		[Json.JsonAttribute("r")]
		public RequiredType RequiredType;

		[Json.JsonAttribute("t")]
		public int TypeId;

		[Json.JsonAttribute("l")]
		public int Level;

		[Json.JsonAttribute("c")]
		public int Count;
	}

	/// <summary>
	/// Serializable marks this class for runtime serializers in addition to its JSON field mapping.
	/// The level class below carries the same attribute.
	/// </summary>
	[System.Serializable]
	public class TechnologyTypeInfo : ILeveledTypeInfo<TechnologyLevelInfo>
	{
		[Json.JsonAttribute("de")]
		public Assets.Core.Model.Common.Localization.LocalizedText BonusDescription;

		[Json.JsonAttribute("ud")]
		public Assets.Core.Model.Common.Localization.LocalizedText UpgradeDescription;

		/// <summary>
		/// A nullable flag under key "b", like DrawingTypeInfo.IsBlockedForTrade, so null differs
		/// from false.
		/// </summary>
		[Json.JsonAttribute("b")]
		public bool? IsBlockedForeTrade;

		[Json.JsonAttribute("lc")]
		public TechnologyLevelInfo[] LevelInfos
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Per-level technology bonuses. Troop bonuses are int-keyed dictionaries of int values, while
	/// inventory bonuses are int-keyed dictionaries of double values. Alongside these sit caravan
	/// values, unit and army size limit bonuses, resource rates, and quest and hospital values.
	/// </summary>
	[System.Serializable]
	public class TechnologyLevelInfo
	{
		[Json.JsonAttribute("b")]
		public Dictionary<int, int> TroopsBonus;

		[Json.JsonAttribute("ab")]
		public Dictionary<int, int> TroopsAttackBonus;

		[Json.JsonAttribute("db")]
		public Dictionary<int, int> TroopsDefBonus;

		[Json.JsonAttribute("sb")]
		public Dictionary<int, int> TroopsMoveSpeedBonus;

		[Json.JsonAttribute("cb")]
		public Dictionary<int, int> TroopsConstructionSpeedBonus;

		[Json.JsonAttribute("ccb")]
		public Dictionary<int, int> TroopsCreditsConsumptionBonus;

		[Json.JsonAttribute("f")]
		public int? CaravanQuantity;

		[Json.JsonAttribute("g")]
		public int? CaravanCapacityPercent;

		[Json.JsonAttribute("h")]
		public int? CaravanSpeed;

		/// <summary>
		/// A MovingUnitCount, whose Add can sum these per-level bonuses into a running total.
		/// </summary>
		[Json.JsonAttribute("u")]
		public MovingUnitCount UnitCountLimitBonus;

		[Json.JsonAttribute("a")]
		public ArmySize ArmySizeLimitBonus;

		[Json.JsonAttribute("m")]
		public Resources DynamicResourceMiningSpeedPerHour;

		[Json.JsonAttribute("p")]
		public Resources ResourceProductionBonusPerHour;

		[Json.JsonAttribute("dq")]
		public double DailyQuestsResourceBonuses;

		[Json.JsonAttribute("dg")]
		public double DailyQuestsGemDropRate;

		[Json.JsonAttribute("i")]
		public Dictionary<int, double> InventoryPowderSpeedBonus;

		[Json.JsonAttribute("d")]
		public Dictionary<int, double> InventoryDustBonus;

		[Json.JsonAttribute("x")]
		public double HospitalHealingQueueHours;
	}

	public class MovingUnitCount
	{
		[Json.JsonAttribute("a")]
		public int AttackCount;

		[Json.JsonAttribute("l")]
		public int RaidLocationsCount;

		[Json.JsonAttribute("c")]
		public int CaravansCount;

		[Json.JsonAttribute("r")]
		public int ReconCount;

		/// <summary>
		/// Adds each of the four counts from added onto this instance in place and returns nothing.
		/// For example, {2, 1, 0, 3} plus {1, 0, 2, 0} leaves {3, 1, 2, 3}. A null argument throws
		/// NullReferenceException on the first read, after no field has changed.
		/// </summary>
		public void Add(MovingUnitCount added)
		{
			AttackCount += added.AttackCount;
			RaidLocationsCount += added.RaidLocationsCount;
			CaravansCount += added.CaravansCount;
			ReconCount += added.ReconCount;
		}
	}
}
