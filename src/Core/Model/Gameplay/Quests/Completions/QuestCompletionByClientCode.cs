using Assets.Core.Model.Gameplay.Quests.Data;
using JetBrains.Annotations;

namespace Assets.Core.Model.Gameplay.Quests.Completions
{
    /// <summary>
    /// Values are explicit and grouped by tens, with gaps between groups. Give a new code an unused
    /// number within its group. Skipped at -1 sits below None, which is 0 and so the default.
    /// </summary>
    public enum QuestCompletionByClientCode
    {
        Skipped = -1, // инициатор "перестал хотеть" засчитывать данное задание; дает 0 очков в тренировке

        None=0,
        OpenAchievements = 5,
        OpenRatings=6,
        OpenProfile=7,
        OpenMail=8,
        OpenAdviser=9,
        OpenFullScreen=10,
        OpenHelp=19,
        OpenBlackMarket=20,
        OpenRadar=21,

        OpenUserDemo=30,
        OpenUserBeginner=31,
        OpenUserEnemy=32,

        OpenSceneObject=50,
        
        OpenTreasure=60,
        OpenTowersMap=70,

        AddKnownUser=100, //Добавить данного пользователя в список "Знакомых"

        LikeFacebook=110, // зарегистрировать Like для сообщества в Фб
        JoinGroupOdnoklassniki=111, // присоедениться к сообществу в Одноклассниках
        JoinGroupMailRu=112, // присоедениться к сообществу в Mail.Ru
        JoinGroupVk=113, // присоедениться к сообществу в В Контакте

        CreateGlobalId=140, //создать Global ID
        CreateFacebookId = 141,
        BindAccountExternalId = 142, // внешний аккаунт был связан с локальным
        JoinForum=151,

        SendFbInvitation = 152,
        AppBookmarkAdd = 163,
     
        GiftCreated = 174, // Был создн подарок. Точнее еще не был создан, но в ближайшую милисекунду будет создан

        OpenAlbumJesperKyd=175, //Открыть альбом Jesper Kyd
        
        OpenBattleReport=180, //Прочитать любой бой
        BattleReportDone=186, //Участвовал в бою

        /// <summary>
        /// The Avp codes run 200–209 without gaps, and OpenAllianceCity takes the next number, 210.
        /// A new code here would start at 211.
        /// </summary>
        AvpShowTempleOnGlobalMap=200,
        AvpVisitTemple=201,
        AvpBuildAvpLab=202,
        AvpShowUnits=203,
        AvpUpgradeBuilding=204,
        AvpShowExtraUnits=205,
        AvpShowAvpMines=206,
        AvpShowStoryRaids=207,
        AvpShowStrategyUnits=208,
        AvpOutro=209,
        OpenAllianceCity=210
    }
}
