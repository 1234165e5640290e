/*
 * Loads the knowledge-base categories and articles for an app and language on a worker thread. It
 * links them into a tree under a synthetic root and gives the tree to the support model. When
 * there is exactly one top-level category, that category becomes the tree's top instead of the
 * synthetic root.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Common.Kayako;
using KayakoRestApi.Core.Knowledgebase;

namespace Assets.Core.Dependencies.Kayako.Commands
{
    public class LoadFaqCmd : BaseKayakoCmd
    {
        private readonly ISupport _support;
        private readonly string _appId;
        private readonly string _lang;

        public LoadFaqCmd(ISupport support, string appId, string lang) : base("LoadFaq")
        {
            _support = support;
            _appId = appId;
            _lang = lang;
        }

        protected override void Action()
        {
            // A null support object ends Action quietly, so the base class still reports OK.
            if (_support == null)
            {
                return;
            }

            List<KnowledgebaseCategory> categories = _support.Client.Knoweledgebase.GetKnowledgebaseCategories(_appId, _lang);
            List<KnowledgebaseArticle> articles = _support.Client.Knoweledgebase.GetKnowledgebaseArticles(_appId, _lang);
            _support.UpdateKnowledgebase(CreateFaqFromData(categories, articles));
        }

        KnowledgebaseCategory CreateFaqFromData(List<KnowledgebaseCategory> categories, List<KnowledgebaseArticle> articles)
        {
            // The synthetic root matches top-level categories through its Id, which is never set
            // here. Its parent links are cleared explicitly.
            var parentCategory = new KnowledgebaseCategory();
            parentCategory.ParentKnowledgebaseCategory = null;
            parentCategory.ParentKnowledgebaseCategoryId = 0;
            parentCategory.Subcategories = GetSubcategoriesWithArticles(categories, articles, parentCategory);

            // With a single top-level category, that category is returned as the top. Its parent
            // link still points to the unreturned synthetic root.
            return parentCategory.Subcategories.Count == 1 ? parentCategory.Subcategories[0] : parentCategory;
        }


        // Get a list of subcategories for one category, with those subcategories containing
        // their own list of sucategories and with those lists containing a list of articles
        // ParentKnowledgebaseCategoryId specifies the subcategory Parent Id
        List<KnowledgebaseCategory> GetSubcategoriesWithArticles(List<KnowledgebaseCategory> categorySet, List<KnowledgebaseArticle> articleSet, KnowledgebaseCategory parentCategory)
        {
            var catResult = new List<KnowledgebaseCategory>();
            foreach (KnowledgebaseCategory c in categorySet)
            {
                // Each recursion level scans the whole category list for children of the given
                // parent. The tree is built depth first, and the category objects themselves are
                // changed.
                if (c.ParentKnowledgebaseCategoryId == parentCategory.Id)
                {
                    c.ParentKnowledgebaseCategory = parentCategory;
                    c.Subcategories = GetSubcategoriesWithArticles(categorySet, articleSet, c);
                    // The article list is rebuilt on every call. An article whose Categories array
                    // lists several categories ends up in each of them.
                    c.Articles = new System.Collections.Generic.List<KnowledgebaseArticle>();
                    foreach (KnowledgebaseArticle a in articleSet)
                    {
                        // If an article has the same category id as the subcategory, then add the article
                        if (Array.IndexOf(a.Categories, c.Id) != -1)
                        {
                            c.Articles.Add(a);
                        }
                    }
                    catResult.Add(c);
                }
            }
            return catResult;
        }
    }
}
