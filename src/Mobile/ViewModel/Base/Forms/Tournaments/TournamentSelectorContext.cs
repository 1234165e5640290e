/*
 * Builds the event selector form from the user's quests, discounts, alliance missions, blue lights
 * and the attack and defense offer. Subscribe enables five change sources, and Refresh rebuilds
 * all eight lists, each from a helper or local method and its own item context type. MarkAsDirty
 * goes into several item params as the callback for an ending duration. NoEvents is derived last,
 * from the list sizes this refresh left.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.GlobalEvents;
using Assets.Mobile.ViewModel.Base.Forms.Quests;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.Tournaments
{
    /// <summary>
    /// Lists every running event, one list per kind: the attack and defense offer, gifts,
    /// discounts, tournaments, upcoming events, the alliance mission, personal events and blue
    /// lights. An item whose time runs out rebuilds the lists.
    /// </summary>
    public class TournamentSelectorContext : FormContext
    {
        /// <summary>
        /// Holds at most one item, because GetOffers yields a single params only while the offer is
        /// active.
        /// </summary>
        public readonly ContextList<GlobalEventSelectorItemContext> Offers = new ContextList<GlobalEventSelectorItemContext>();
        public readonly ContextList<GlobalEventSelectorItemContext> Gifts = new ContextList<GlobalEventSelectorItemContext>();
        public readonly ContextList<GlobalEventSelectorItemContext> Discounts = new ContextList<GlobalEventSelectorItemContext>();
        public readonly ContextList<GlobalEventSelectorItemContext> Tournaments = new ContextList<GlobalEventSelectorItemContext>();
        public readonly ContextList<GlobalEventSelectorItemContext> QuestTeasers = new ContextList<GlobalEventSelectorItemContext>();
        public readonly ContextList<GlobalEventSelectorItemContext> AllianceMissions = new ContextList<GlobalEventSelectorItemContext>();
        public readonly ContextList<GlobalEventSelectorItemContext> PersonalEvents = new ContextList<GlobalEventSelectorItemContext>();
        public readonly ContextList<GlobalEventSelectorItemContext> BlueLights = new ContextList<GlobalEventSelectorItemContext>();
        /// <summary>
        /// True only when all eight lists came out empty in the latest Refresh.
        /// </summary>
        public readonly BoolProperty NoEvents = new BoolProperty();

        protected override void Initialize(UserReadGuard user)
        {
            TitleText.SetLocalizedValue("forms-tournamentsSelector-formTitle");
        }

        protected override void Subscribe(UserReadGuard user)
        {
            // Quest states, quest discount states, static discounts, alliance missions and blue
            // lights are the subscribed sources.
            Subscriber.Enable(user.Quests.StatesChanged);
            Subscriber.Enable(user.Quests.DiscountStatesChanged);
            Subscriber.Enable(user.GlobalEvents.StaticDiscounts.DiscountsChanged);
            Subscriber.Enable(user.Alliance.Missions.OnChanged);
            Subscriber.Enable(user.Bluelight.OnChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            // Each list takes its params through GetSetter, and Set names the item context class
            // its items are made as.
            Offers.GetSetter(GetOffers(user)).Set<GlobalEventAttackDefenseBoostItemOfferContext>(user);
            // Gifts, static discounts, quest teasers and blue lights get MarkAsDirty so an
            // expiring item asks for a rebuild; tournaments and alliance missions are built here
            // without it.
            Gifts.GetSetter(GlobalEventsHelper.GetGiftsStates(user, MarkAsDirty)).Set<GiftItemContext>(user);
            // Discounts go through the virtual SetDiscounts so a subclass can pick the item
            // context.
            SetDiscounts(user, GlobalEventsHelper.GetStaticDiscountsList(user, MarkAsDirty));
            Tournaments.GetSetter(TournamentHelper.GetTournamentsList(user)).Set<GlobalEventTournamentItemContext>(user);
            QuestTeasers.GetSetter(TournamentHelper.GetQuestTeasersList(user, MarkAsDirty)).Set<GlobalEventQuestTeaserItemContext>(user);
            AllianceMissions.GetSetter(GlobalEventsHelper.GetAllianceMissionsContextList(user)).Set<GlobalEventAllianceMissionItemContext>(user);
            PersonalEvents.GetSetter(GetPersonalEvents(user)).Set<GlobalEventPersonalEventItemContext>(user);
            BlueLights.GetSetter(GlobalEventsHelper.GetBlueLightStates(user, true, MarkAsDirty)).Set<BlueLightItemContext>(user);

            // Read after every list is set, so the sum matches this refresh; for example, 0 items
            // everywhere but one tournament gives false.
            NoEvents.Set(Offers.Count + Gifts.Count + Discounts.Count + Tournaments.Count + QuestTeasers.Count
                         + AllianceMissions.Count + PersonalEvents.Count + BlueLights.Count == 0);
        }

        /// <summary>
        /// Flavours show discounts with their own item.
        /// </summary>
        protected virtual void SetDiscounts(UserReadGuard user, IEnumerable<GlobalEventSelectorItemContext.Params> discounts)
        {
            // The base form makes discounts as GlobalEventDiscountItemContext items.
            Discounts.GetSetter(discounts).Set<GlobalEventDiscountItemContext>(user);
        }

        /// <summary>
        /// An iterator: the active check runs only when the sequence is enumerated, and it yields
        /// one params or none.
        /// </summary>
        private IEnumerable<GlobalEventSelectorItemContext.Params> GetOffers(UserReadGuard user)
        {
            if (!AttackDefenseBoostItemOfferHelper.CheckIsOfferActive(user))
                yield break;

            // No State is given; the offer item is identified by its EventType.
            yield return new GlobalEventSelectorItemContext.Params
            {
                UsageType = GlobalEventSelectorItemContext.UsageType.ListItem,
                EventType = GlobalEventsHelper.EventType.AttackDefenseBoostItemOffer,
                OnDurationFinish = MarkAsDirty
            };
        }

        private IEnumerable<GlobalEventSelectorItemContext.Params> GetPersonalEvents(UserReadGuard user)
        {
            // ToList builds the params once, at this call, instead of again on every enumeration
            // of the query.
            return QuestsFilterHelper.GetPersonalEventQuests(user).Select(q => new GlobalEventSelectorItemContext.Params
            {
                State = q,
                UsageType = GlobalEventSelectorItemContext.UsageType.ListItem,
                EventType = GlobalEventsHelper.EventType.PersonalEvent,
                OnDurationFinish = MarkAsDirty
            }).ToList();
        }
    }
}
