/*
 * Starts, continues or requests a restart of login, each with LoginParams.
 */
namespace Assets.Core.Model.Gameplay.Login
{
    public interface ILoginManager
    {
        void StartLogin(LoginParams loginParams);
        void ContinueLogin(LoginParams loginParams);

        void RequestRestart(LoginParams loginParams);
    }
}
