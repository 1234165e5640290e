/*
 * Guest = 0, which is the default, and Authorized = 1.
 */
namespace Assets.Core.Model.Gameplay.Login
{
    public enum AccountType
    {
        Guest		= 0,
        Authorized	= 1
    }
}
