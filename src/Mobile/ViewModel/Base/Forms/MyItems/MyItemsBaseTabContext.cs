/*
 * Base for the my-items tabs: it keeps an ItemsCount for the tab button and maps categories to a
 * tab index and a visible group. Each GroupLink is one inner tab, and its Datas list that tab's
 * categories in group order. Refresh is sealed: it runs the subclass's FillData, then drops the
 * normalized subscription when the tab has no links.
 */
namespace Assets.Mobile.ViewModel.Base.Forms.MyItems
{
    using System.Collections.Generic;
    using BlackMarket;
    using Core.Model.Gameplay;
    using Core.ViewModel.Common.Contextes.Core;
    using Core.ViewModel.Common.Contextes.Tabs;

    public abstract class MyItemsBaseTabContext : MultiTabContext<Categories>, IMyItemsTabContext<Categories>
    {
        public readonly IntProperty ItemsCount = new IntProperty();

        protected abstract void FillData(UserReadGuard user);

        protected MyItemsBaseTabContext(params GroupLink[] links) : base(links)
        {
        }

        public virtual void Update(UserReadGuard user)
        {
            ItemsCount.Set(GetItemsCount(user));
        }

        protected virtual int GetItemsCount(UserReadGuard user)
        {
            return GetItemsCount(user, Links);
        }

        /// <summary>
        /// The same sum over the given links, for counting the items of tabs that are not open
        /// (the my-items button).
        /// </summary>
        public static int GetItemsCount(UserReadGuard user, IEnumerable<GroupLink> links)
        {
            // Sums the provider's count for every category of every link, so a category listed in
            // two links is counted twice. Example: links [A,B] and [C] holding 2, 0 and 3 items
            // give 5.
            int count = 0;
            foreach (var link in links)
            {
                for (var i = 0; i < link.Datas.Length; i++)
                {
                    Categories cat = link.Datas[i];
                    count += BlackMarketItemsProvider.ItemsCountByCategorie(user, cat);
                }
            }
            return count;
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.BlackMarket.ItemsChanged);
            if (Links != null)
                Subscriber.EnableOnNormalized(user);
        }

        sealed protected override void Refresh(UserReadGuard user)
        {
            FillData(user);
            RefreshOnNormalized(user);
        }

        sealed protected override void RefreshOnNormalized(UserReadGuard user)
        {
            if (Links == null)
                Subscriber.DisableOnNormalized();
        }

        public override bool TrySetData(Categories cat)
        {
            // The first link that contains the category wins. Its position becomes TabIndex and
            // the category becomes Data.
            for (var i = 0; i < Links.Length; i++)
            {
                var link = Links[i];
                if (FindCategory(cat, link))
                {
                    TabIndex.Set(i);
                    Data = cat;
                    VisibleGroup.Set(GetDefaultVisibleGroup(link, Data));
                    return true;
                }
            }
            return false;
        }

        private static bool FindCategory(Categories cat, GroupLink groupLink)
        {
            foreach (Categories category in groupLink.Datas)
            {
                if (category == cat)
                    return true;
            }
            return false;
        }

        private static int GetDefaultVisibleGroup(GroupLink link, Categories cat)
        {
            // If the requested category has items, its own position is returned. Otherwise the
            // first position whose category has items is returned, or -1 if none has any. Example:
            // Datas [A,B,C] with counts 0, 0, 3 and cat B gives 2; with B at 1 it gives 1.
            bool itemsCount = BlackMarketItemsProvider.ItemsCountByCategorie(cat) > 0;
            for (int i = 0; i < link.Datas.Length; ++i)
            {
                if (itemsCount)
                {
                    if (link.Datas[i] == cat)
                        return i;
                }
                else if (BlackMarketItemsProvider.ItemsCountByCategorie(link.Datas[i]) > 0)
                    return i;
            }
            return -1;
        }
    }
}
