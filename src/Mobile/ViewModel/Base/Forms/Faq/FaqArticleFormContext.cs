/*
 * Shows one knowledge-base article taken from the form state. Refresh shows the subject at once,
 * blanks the body and blocks input with the waiting view while GetArticleContent fetches the text;
 * the callback unblocks the view and fills the body and title.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using KayakoRestApi.Core;
using KayakoRestApi.Core.Knowledgebase;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Model.Common.Localization;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using UserEditState = Assets.Core.Model.Network.GameServer.UserEditState;

namespace Assets.Mobile.ViewModel.Base.Forms.Faq
{
  using Core = Assets.Core.ViewModel.Common.Contextes.Core;

  public class FaqArticleFormContext : FormContext<FaqArticleFormContext.State>
  {
    #region State

    public class State
    {
      public KnowledgebaseArticle Article;

      public State()
      {
      }
    }

    #endregion
    #region Initialize
    
    public readonly Core.StringProperty ArticleTitle = new Core.StringProperty();
    public readonly Core.StringProperty ArticleText = new Core.StringProperty();

    protected override void Initialize(UserReadGuard user)
    {
      TitleText.SetLocalizedValue("forms-faqArticleForm-title");
    }

    protected override void Refresh(UserReadGuard user)
    {
      ArticleTitle.Set(CurrentState.Article.Subject);
      // Clearing first stops the previous article's body from showing while the new one loads.
      ArticleText.Set(null);
      
      AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked);
      AppViewModel.KayakoSupport.GetArticleContent(CurrentState.Article, content =>
      {
        AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
        ArticleText.Set(content);
        ArticleTitle.Set(CurrentState.Article.Subject);
      });
    }

    /// <summary>
    /// Applies fetched content the same way the Refresh callback does: it unblocks the view, then
    /// sets the body and title.
    /// </summary>
    private void RefreshArticle(string content)
    {
      AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
      ArticleText.Set(content);
      ArticleTitle.Set(CurrentState.Article.Subject);
    }

    #endregion
  }
}
