/*
 * Form targets 1 to 9; the default 0 matches none.
 */
namespace Assets.Core.Model.Gameplay.DeepLinking
{
    public enum DeepLinkFormTarget
    {
        Bank = 1,
        BlackMarket = 2,
        News = 3,
        LastNews = 4,
        MyLeague = 5,
        Hospital = 6,
        Events = 7,
        VipStatus = 8,
        Mail = 9,
    }
}
