using Assets.Mobile.ViewModel.Base.Forms.Questinfo;
using Assets.Mobile.Views.Base.Forms;

namespace Assets.Mobile.Views.Stormfall.Forms
{
    /// <summary>
    /// Quest info form. All of its behaviour comes from the base class.
    /// </summary>
    public class StormfallQuestInfoForm : QuestInfoFormBase<StormfallQuestInfoContext>
    {
    }
}
