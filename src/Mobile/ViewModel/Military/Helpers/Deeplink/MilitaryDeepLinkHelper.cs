/*
 * Turns deep link data into a query for the form to open, sometimes with a starting state or an
 * action. Targets without a mapping give null.
 */
using Assets.Core.Model.Gameplay.DeepLinking;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.MailForm;
using Assets.Mobile.ViewModel.Base.Helpers.Deeplink;

namespace Assets.Mobile.ViewModel.Military.Helpers.Deeplink
{
    public class MilitaryDeepLinkHelper : DeeplinkHelper
    {
        protected override DeeplinkQuery CreateQueryFromData(DeepLinkData data)
        {
            // FormTarget is cast to the target enum, so a number with no case falls through to the
            // error below.
            switch ((DeepLinkFormTarget)data.FormTarget)
            {
                case DeepLinkFormTarget.Bank:
                {
                    return new DeeplinkQuery(FormType.BankForm);
                }
                case DeepLinkFormTarget.BlackMarket:
                {
                    // The black market opens on the infantry troops category.
                    return new DeeplinkQuery(FormType.BlackMarketForm, new BlackMarketBaseContext.State(Assets.Mobile.ViewModel.Base.Forms.BlackMarket.Categories.InfantryTroops));
                }
                case DeepLinkFormTarget.News:
                {
                    // News and Mail both open the mail form, on the news tab and the military
                    // reports tab.
                    return new DeeplinkQuery(FormType.MailForm, new MailBaseContext.State(MailBaseContext.Tab.News));
                }
                case DeepLinkFormTarget.LastNews:
                {
                    return new DeeplinkQuery(FormType.NewsForm, action: CreateNewsState);
                }
                case DeepLinkFormTarget.MyLeague:
                {
                    return new DeeplinkQuery(FormType.EmbassyForm, action: MyLeagueAction);
                }
                case DeepLinkFormTarget.Hospital:
                {
                    return new DeeplinkQuery(FormType.HospitalForm);
                }
                case DeepLinkFormTarget.Events:
                {
                    // Events gives null and logs nothing, unlike an unknown target.
                    return null;
                }
                case DeepLinkFormTarget.VipStatus:
                {
                    return new DeeplinkQuery(FormType.VipStatusForm, action: VipStatusAction);
                }
                case DeepLinkFormTarget.Mail:
                {
                    return new DeeplinkQuery(FormType.MailForm, new MailBaseContext.State(MailBaseContext.Tab.MilitaryReports));
                }
            }

            Log.Error("Unknown deeplink form target");

            return null;
        }
    }
}
