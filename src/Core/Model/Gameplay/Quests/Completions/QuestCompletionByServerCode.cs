namespace Assets.Core.Model.Gameplay.Quests.Completions
{
    /// <summary>
    /// There is no zero member, so a default value matches no code. Numbers are explicit and
    /// non-contiguous, so give a new code a number no member uses.
    /// </summary>
    public enum QuestCompletionByServerCode
    {
        ChangeSectorName = 1, // смена тайтла сектора

        SaveWarcamp = 2, // Сохранить боевой лагерь в ВК

        AddClanMember = 5,

        SellDrawingPart=11, //Продать чертеж
        ResurrectUnit = 12, // Воскурсить войска заплатив UTM и Gold
        ResurrectFreeUnit = 13, // Воскурсить войска заплатив a Gold        
        CreateOrAcceptTradingOffer=15, //Сделать обмен с другим игроком

        SendTroopsUnit=20, //Отправить любые юниты в любой сектор
        SendTradingUnitWithResources=21, //Отправить торговлю с любым количеством ресурсов в любой сектор
        SendTradingUnitWithDrawing=22, //Отправить торговлю с чертежом в любой сектор

        RetrievedTroopsFromBunker = 23,
        SentUnitToBunker = 24,

        CaptureMine=25, //Захватить любую шахту
        CollectResourcesFromMine=26, //Собрать любые ресурсы в любой своей или захваченной шахте
        CollectResourcesFromLocalStorage=27, //Собрать любые ресурсы из дома
        CollectResourcesFromOccupiedSector=28, //Сорбать ресурсы с занятого сектора

        SendTroopsToBunker=29, //Преслать определенную кличество войск в любо бункер

        CreateAcademy = 31,
        CraftGem = 32,
        
        CreateAlliance = 33,

        UserHeroItem = 35,
        UpgradeItem = 36,
        UnsealItem = 37,

        ChangeHero = 39,
        BreakHeroItem = 40,

    }
}
