// Stand-in for the Kayako client's knowledgebase article (KayakoRestApi.Core.Knowledgebase).
namespace KayakoRestApi.Core.Knowledgebase
{
    public class KnowledgebaseArticle
    {
        public int Id;
        public string Subject;
        public string ContentsText;
        public long LastEditTime;

        /// <summary>The ids of the categories the article is listed in.</summary>
        public int[] Categories;
    }
}
