// Stand-in for the Kayako client's knowledgebase calls (KayakoClient.Knoweledgebase): the
// categories and articles the desk publishes (Desk), in every language.
using System.Collections.Generic;
using KayakoRestApi.Core.Knowledgebase;

namespace KayakoRestApi.Controllers
{
    public class KnowledgebaseController
    {
        internal KnowledgebaseController()
        {
        }

        public List<KnowledgebaseCategory> GetKnowledgebaseCategories(string appId, string lang)
        {
            return Desk.Read().KnowledgebaseCategories;
        }

        public List<KnowledgebaseArticle> GetKnowledgebaseArticles(string appId, string lang)
        {
            return Desk.Read().KnowledgebaseArticles;
        }

        /// <summary>The article with its content when it was edited after knownEditTime; else null.</summary>
        public KnowledgebaseArticle GetArticleContent(int articleId, long? knownEditTime)
        {
            var article = Desk.Read().KnowledgebaseArticles.Find(a => a.Id == articleId);
            return article != null && (knownEditTime == null || article.LastEditTime > knownEditTime) ? article : null;
        }
    }
}
