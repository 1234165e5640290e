/*
 * Lists the contents of one knowledge-base category, which is the form state. Refresh sets the
 * generic title and keeps it for a null state or a top-level category; a category with a parent
 * and a nonzero parent id shows its own title. Rows are the subcategories, and articles are listed
 * only when there are no subcategories.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Model.Common.Localization;
using KayakoRestApi.Core.Knowledgebase;

namespace Assets.Mobile.ViewModel.Base.Forms.Faq
{
  using Core = Assets.Core.ViewModel.Common.Contextes.Core;

  public class FaqFormContext : FormContext<KnowledgebaseCategory>
  {
    #region Initialize

    public readonly Core.Collection<FaqCategoryListItem> ItemsCollection = new Core.Collection<FaqCategoryListItem>();

    protected override void Refresh(UserReadGuard user)
    {
      TitleText.SetLocalizedValue("forms-faqForm-title");
      
      if (CurrentState == null)
        return;
      
      if(CurrentState.ParentKnowledgebaseCategory != null && CurrentState.ParentKnowledgebaseCategoryId != 0)
        TitleText.Set(CurrentState.Title);

      ItemsCollection.Set(GetItems());
    }    

    /// <summary>
    /// Lazy sequence: a category with two subcategories and five articles yields only the two
    /// subcategory rows.
    /// </summary>
    private IEnumerable<FaqCategoryListItem.State> GetItems()
    {
      foreach (var category in CurrentState.Subcategories)
      {
        yield return new FaqCategoryListItem.State() { CategoryInfo = category };
      }
      if (CurrentState.Subcategories.Count == 0)
      {
        foreach (var article in CurrentState.Articles)
        {
          yield return new FaqCategoryListItem.State() { ArticleInfo = article };
        }
      }
    }

    #endregion
  }
}
