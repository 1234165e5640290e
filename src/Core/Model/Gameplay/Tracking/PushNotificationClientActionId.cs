/*
 * Client action ids 0 to 6 for the push notification flow; NotEffective at 0 is the value when
 * nothing is set.
 */
namespace Assets.Core.Model.Gameplay.Tracking
{
    public enum PushNotificationClientActionId
    {
        NotEffective = 0,
        LaunchAfterNotificationClick = 1,
        OpenAfterNotificationClick = 2,
        InGame = 3,
        LaunchAfterIconClick = 4,
        OpenAfterIconClick = 5,
        OpenAfterTrayClick = 6,
    }
}
