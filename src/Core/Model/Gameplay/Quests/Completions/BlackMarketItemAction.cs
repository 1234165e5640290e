/*
 * Tells buying a black market item apart from activating it; Purchase is 0.
 */
namespace Assets.Core.Model.Gameplay.Quests.Completions
{
    public enum BlackMarketItemAction
    {
        Purchase,
        Activation
    }
}
