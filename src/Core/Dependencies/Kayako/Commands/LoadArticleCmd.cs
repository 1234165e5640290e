/*
 * Fetches one article's content on a worker thread, stores it as a note, and copies the new edit
 * time and subject onto the article object held by the caller.
 */
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Dependencies.Kayako.Articles;
using Assets.Core.Model.Common.Kayako;
using Assets.Core.ViewModel;
using KayakoRestApi.Core.Knowledgebase;

namespace Assets.Core.Dependencies.Kayako.Commands
{
    public class LoadArticleCmd : BaseKayakoCmd
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly ISupport _support;
        private readonly KnowledgebaseArticle _article;
        private readonly long _knonwDateTime;

        public LoadArticleCmd(ISupport support, KnowledgebaseArticle article, long knownDateTime) : base("LoadArticleCmd")
        {
            _support = support;
            _article = article;
            _knonwDateTime = knownDateTime;
        }

        protected override void Action()
        {
            // A negative known date sends null and asks for the content unconditionally. Otherwise
            // the date is sent, and a null reply is taken to mean the stored copy is current.
            KnowledgebaseArticle loadedArticle = _support.Client.Knoweledgebase.GetArticleContent(_article.Id, _knonwDateTime >= 0 ? _knonwDateTime : (long?) null);
            if (loadedArticle == null)
            {
                Log.Info("Article already loaded");
                return;
            }

            // The note is saved before the article's edit time changes. That edit time is what
            // later requests pass as the known date.
            AppViewModel.KayakoSupport.Notes.UpdateAndSave(new ArticleNote(loadedArticle));
            _article.LastEditTime = loadedArticle.LastEditTime;
            _article.Subject = loadedArticle.Subject;
        }
    }
}
