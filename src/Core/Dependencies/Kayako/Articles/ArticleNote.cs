/*
 * Holds a locally kept copy of a knowledge-base article's text and last edit time, serialized as
 * JSON under short keys.
 */
using Assets.Core.Model.Gameplay.Misc;
using Json;
using KayakoRestApi.Core.Knowledgebase;

namespace Assets.Core.Dependencies.Kayako.Articles
{
    public class ArticleNote : INote<int>
    {
        [JsonAttribute("id")]
        public int ArticleId;

        [JsonAttribute("d")]
        public long KnownEditDate;

        [JsonAttribute("c")]
        public string Content;

        public ArticleNote(KnowledgebaseArticle article)
        {
            ArticleId = article.Id;
            KnownEditDate = article.LastEditTime;
            Content = article.ContentsText;
        }

        /// <summary>
        /// Skipped in JSON because it only repeats ArticleId under another name.
        /// </summary>
        [JsonSkip]
        public int Id { get { return ArticleId; } }
    }
}
