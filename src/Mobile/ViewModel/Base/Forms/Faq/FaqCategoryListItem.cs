/*
 * List row in the FAQ browser for either a knowledge-base category or an article. Set shows the
 * category title when a category is present and the article subject otherwise; OnCategoryClick
 * opens the FAQ form for a category or the article form for an article. The category is checked
 * first in both places, so a state holding both acts as a category.
 */
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel;
using KayakoRestApi.Core;
using KayakoRestApi.Core.Knowledgebase;
using Assets.Core.ViewModel.Common.Contextes;

namespace Assets.Mobile.ViewModel.Base.Forms.Faq
{
  using Core = Assets.Core.ViewModel.Common.Contextes.Core;

  public class FaqCategoryListItem : SimpleContext, ISettableContext<FaqCategoryListItem.State>
  {
    #region State
    public readonly Core.StringProperty Name = new Core.StringProperty();

    private State _currentInfo;

    public class State
    {
      public KnowledgebaseCategory CategoryInfo;
      public KnowledgebaseArticle ArticleInfo;

      public State()
      {
      }
    }

    public void Set(State info)
    {
      _currentInfo = info;
      Name.Set(_currentInfo.CategoryInfo != null ? _currentInfo.CategoryInfo.Title : _currentInfo.ArticleInfo.Subject);
    }

    #endregion

    public void OnCategoryClick()
    {
      if (_currentInfo.CategoryInfo != null)
        AppViewModel.Forms.Open(FormType.FaqForm, _currentInfo.CategoryInfo);
      else
        AppViewModel.Forms.Open(FormType.FaqArticleForm, new FaqArticleFormContext.State {Article = _currentInfo.ArticleInfo});
    }
  }
}
