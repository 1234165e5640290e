using Assets.Core.Model.Gameplay.Login;

namespace Assets.Core.Model.Common.GlobalEvents
{
    /// <summary>
    /// Asks the login manager to restart the game with these parameters.
    /// </summary>
    public class GlobalEventRestartRequest
    {
        public LoginParams LoginParams;
    }
}
