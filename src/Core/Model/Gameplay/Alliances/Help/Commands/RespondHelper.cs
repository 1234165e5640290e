namespace Assets.Core.Model.Gameplay.Alliances.Help.Commands
{
    /// <summary>
    /// The player's count of responses given today; a count of an earlier day reads as 0.
    /// </summary>
    internal static class RespondHelper
    {
        public static int GetResponsesGiven(UserReadGuard user)
        {
            var date = user.Alliance.Help.ResponsesGivenActualDate;
            return date != null && date.Value.Date == AppModel.ServerTime.UtcNow.Date ? user.Alliance.Help.ResponsesGivenCount : 0;
        }

        public static void AddResponsesGiven(UserEditGuard user, int count)
        {
            var given = GetResponsesGiven(user) + count;
            user.Alliance.Help.ResponsesGivenCount = given < 0 ? 0 : given;
            user.Alliance.Help.ResponsesGivenActualDate = AppModel.ServerTime.UtcNow.Date;
        }
    }
}
