/*
 * Client actions in two bands: 0 to 8, and a mobile band from 10000 to 10010 that repeats some
 * names with a Mobile prefix at different numbers, such as OpenBank 3 and MobileOpenBank 10001.
 * OpenBuilding = 0 is the default.
 */
namespace Assets.Core.Model.Gameplay.Messages.Data
{
    public enum ClientActionType
	{
		OpenBuilding		= 0,
		OpenQuest			= 1,
		OpenUrl				= 2,
		OpenBank			= 3,
		OpenGift			= 4,
		OpenUnitShop		= 5,
		OpenBuildingShop	= 6,
        OpenMap				= 7,
		OpenTechnologyTree	= 8,
		
		MobileOpenBuilding			= 10000,
		MobileOpenBank				= 10001,
		MobileOpenBlackMarket		= 10002,
		MobileOpenMap				= 10003,
        MobileOpenMapTowers         = 10004,
		MobileOpenTournament		= 10005,
        MobileOpenRating            = 10006,
        MobileOpenAlliance          = 10007,
        MobileOpenProfile           = 10008,
        MobileOpenQuest             = 10009,
        MobileOpenMyItems           = 10010
	}
}
