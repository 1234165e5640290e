using System.Linq;
using System.Threading;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms.Faq;
using Assets.Mobile.ViewModel.Base.Forms.Settings;
using Assets.Mobile.Views.Base.Forms;
using Assets.Mobile.Views.Base.Popups;
using Assets.Mobile.Views.Military.Forms;
using Game.Tests.Start;
using Xunit;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// Support and FAQ, run from the settings' help page as the Military program reaches them,
    /// against the support desk stand-in (stubs/Kayako, its published desk in Kayako/desk.json).
    /// </summary>
    public class SupportTests
    {
        /// <summary>
        /// The help page loads the desk's FAQ; its categories open one into another and an article
        /// shows its text.
        /// </summary>
        [Fact]
        public void FaqOpensACategoryAndReadsAnArticle() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var help = Help(session);
            session.Until(() => AppViewModel.KayakoSupport.CanShowFaq());
            help.OnHelp();
            session.Frames(3);
            var faq = LoggedIn.Opened<FaqForm>(f => f.IsOpened).Context;
            Assert.Equal(new[] { "Getting started", "Alliances" }, Names(faq));

            faq.ItemsCollection[0].OnCategoryClick();
            session.Frames(3);
            faq = LoggedIn.Opened<FaqForm>(f => f.IsOpened).Context;
            Assert.Equal(new[] { "Building your base", "Training troops" }, Names(faq));
            faq.ItemsCollection[1].OnCategoryClick();
            session.Frames(3);
            var article = LoggedIn.Opened<FaqArticleForm>(f => f.IsOpened).Context;
            session.Until(() => article.ArticleText.Value == "Barracks train infantry.");
            Assert.Equal("Training troops", article.ArticleTitle.Value);
            Assert.Empty(session.Errors);
        }));

        /// <summary>
        /// The help page's support opens the ticket list; a ticket is created in a category of the
        /// desk, listed, and its conversation takes a reply. A ticket without its text is refused.
        /// </summary>
        [Fact]
        public void SupportCreatesATicketAndRepliesInIt() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            Help(session).OnAsk();
            session.Frames(3);
            var support = LoggedIn.Opened<SupportForm>(f => f.IsOpened).Context;
            session.Until(() => support.Inited.Value);
            Assert.False(support.HaveTickets.Value);

            support.CreateTicket();
            session.Frames(3);
            var manager = Current<SupportTicketsManagerContext>(FormType.SupportTicketsManagerForm);
            Assert.Equal(new[] { "Payments", "Game issue" }, manager.TicketCategories.List.Select(c => c.Title.Value));
            manager.TicketCategories.List[0].OnClick();
            session.Frames(3);
            manager = Current<SupportTicketsManagerContext>(FormType.SupportTicketsManagerForm);
            Assert.Equal("Purchases that did not arrive.", manager.TicketDescription.Value);
            Assert.Single(manager.SubCategoryStringItems.List);
            manager.Theme.Set("Gold pack");
            manager.OnSend();
            session.Frames(3);
            Assert.NotNull(LoggedIn.Opened<AlertPopup>(p => p.IsOpened));
            AppViewModel.Alerts.CloseAllPopups();

            manager.Description.Set("Paid but got nothing.");
            manager.SubCategoryStringItems.List[0].Text.Set("A-1001");
            manager.OnSend();
            session.Until(() => support.Items.Count == 1);
            Assert.Equal("Gold pack", support.Items.List[0].Title.Value);
            Assert.Equal("Order number: A-1001\nPaid but got nothing.\n", support.Items.List[0].Message.Value.Replace("\r", ""));

            support.Items.List[0].OnClick();
            session.Frames(3);
            var dialog = LoggedIn.Opened<MilitarySupportDialogForm>(f => f.IsOpened).Context;
            session.Until(() => dialog.Items.Count == 1);
            Assert.True(dialog.IsCanWrtiteNewMessage.Value);
            dialog.Message.Set(" It arrived now, thanks. ");
            dialog.OnSend();
            // The reply joins the ticket's posts, which the dialog reads, on the main thread alone:
            // the desk's answer on its pool thread leaves them as they are until the next frame.
            Assert.False(SpinWait.SpinUntil(() => AppViewModel.KayakoSupport.GetPostsByTicketId(dialog.CurrentState.Id).Count == 2, 1000));
            session.Until(() => dialog.Items.Count == 2);
            Assert.Equal(2, AppViewModel.KayakoSupport.GetPostsByTicketId(dialog.CurrentState.Id).Count);
            Assert.Empty(session.Errors);
        }));

        /// <summary>
        /// The ticket list, filtered on all categories, shows a ticket of the desk's second
        /// category.
        /// </summary>
        [Fact]
        public void SupportListsATicketOfAnotherCategory() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            Help(session).OnAsk();
            session.Frames(3);
            var support = LoggedIn.Opened<SupportForm>(f => f.IsOpened).Context;
            session.Until(() => support.Inited.Value);
            support.CreateTicket();
            session.Frames(3);
            var manager = Current<SupportTicketsManagerContext>(FormType.SupportTicketsManagerForm);
            manager.TicketCategories.List[1].OnClick();
            session.Frames(3);
            manager = Current<SupportTicketsManagerContext>(FormType.SupportTicketsManagerForm);
            manager.Theme.Set("Map does not scroll");
            manager.Description.Set("The map stops at the border.");
            manager.OnSend();
            session.Until(() => AppViewModel.KayakoSupport.Tickets.Count == 1);
            session.Frames(3);
            Assert.Equal("Map does not scroll", Assert.Single(support.Items.List).Title.Value);
            Assert.Empty(session.Errors);
        }));

        /// <summary>
        /// The settings form on its help page, as the settings' tabs show it.
        /// </summary>
        private static HelpContext Help(LoggedIn session)
        {
            var settings = session.OpenForm<SettingsContext>(FormType.SettingsForm, new SettingsContext.State
            {
                TabToOpen = SettingsContext.Tab.VariaSettings,
                VariaSettingsState = new VariaSettingsContext.State { TabToOpen = VariaSettingsContext.Tab.Help }
            });
            var varia = (VariaSettingsContext)settings.Tabs[(int)SettingsContext.Tab.VariaSettings];
            return (HelpContext)varia.Tabs[(int)VariaSettingsContext.Tab.Help];
        }

        private static string[] Names(FaqFormContext faq)
        {
            return Enumerable.Range(0, faq.ItemsCollection.Count).Select(i => faq.ItemsCollection[i].Name.Value).ToArray();
        }

        /// <summary>
        /// The context of the open form of that type.
        /// </summary>
        private static TContext Current<TContext>(FormType type) where TContext : class
        {
            var form = LoggedIn.Opened<IFormState>(f => f.Type == type && f.IsOpened);
            Assert.NotNull(form);
            return form.GetType().GetProperties().Where(p => p.Name == "Context").Select(p => p.GetValue(form)).OfType<TContext>().First();
        }
    }
}
