using Assets.Mobile.ViewModel.Base.Forms.Quests;

namespace Assets.Mobile.ViewModel.Base.Controls
{
    /// <summary>
    /// The kind of object a related object row shows. Building, Technology, Site (troops) and
    /// Achievement keep the numbers of QuestItemHelper.QuestGeneralIconTypes, which rows of quest
    /// objects write to the same GroupId; Unknow is a row without an object.
    /// </summary>
    public enum SceneObjectGroup
    {
        Unknow = -1,
        Building = QuestItemHelper.QuestGeneralIconTypes.Building,
        Technology = QuestItemHelper.QuestGeneralIconTypes.Technology,
        Site = QuestItemHelper.QuestGeneralIconTypes.Troops,
        Achievement = QuestItemHelper.QuestGeneralIconTypes.Achievement
    }
}
