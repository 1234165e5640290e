/*
 * Hit kinds Normal 20 and Critical 40; Miss = 0, listed last, is the default.
 */
namespace Assets.Core.Model.Gameplay.Dragon.Data
{
    public enum HitType
    {
        Normal = 20,
        Critical = 40,
        Miss = 0
    }
}
