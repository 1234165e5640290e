namespace Assets.Core.Model.Gameplay.Quests
{
    public class BlackMarketQuestId
    {
        public const int OpenChestQuestPrototypeId = 220000;

        public const int GemCraftQuestPrototypeId = 220001;
    }
}
