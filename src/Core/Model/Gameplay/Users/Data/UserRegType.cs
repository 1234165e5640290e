/*
 * Registration kinds; Unknown at 0 is what an unset value reads as.
 */
namespace Assets.Core.Model.Gameplay.Users.Data
{
    public enum UserRegType
    {
        Unknown = 0,
        StartNow = 1,
    }
}
