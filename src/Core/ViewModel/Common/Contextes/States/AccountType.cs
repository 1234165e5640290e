/*
 * Names two account kinds, Facebook (0, the default value) and Viber (1).
 */
namespace Assets.Core.ViewModel.Common.Contextes.States
{
    public enum AccountType
    {
        Facebook,
        Viber
    }
}
