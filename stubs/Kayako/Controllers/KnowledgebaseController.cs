// Stand-in for the Kayako client's knowledgebase calls (KayakoClient.Knoweledgebase). Nothing
// publishes categories or articles through this client, so the knowledgebase is empty.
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
            return new List<KnowledgebaseCategory>();
        }

        public List<KnowledgebaseArticle> GetKnowledgebaseArticles(string appId, string lang)
        {
            return new List<KnowledgebaseArticle>();
        }

        /// <summary>The article's content newer than knownEditTime; null, as no article exists.</summary>
        public KnowledgebaseArticle GetArticleContent(int articleId, long? knownEditTime)
        {
            return null;
        }
    }
}
