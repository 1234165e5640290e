// Stand-in for the Kayako client's knowledgebase category (KayakoRestApi.Core.Knowledgebase).
using System.Collections.Generic;

namespace KayakoRestApi.Core.Knowledgebase
{
    public class KnowledgebaseCategory
    {
        public int Id;
        public string Title;
        public int ParentKnowledgebaseCategoryId;
        public KnowledgebaseCategory ParentKnowledgebaseCategory;
        public List<KnowledgebaseCategory> Subcategories;
        public List<KnowledgebaseArticle> Articles;
    }
}
