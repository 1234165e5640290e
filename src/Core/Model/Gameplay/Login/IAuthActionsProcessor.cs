/*
 * Processes one DeviceAuthAction within its AuthActionsChain, and can save and restore state.
 */
namespace Assets.Core.Model.Gameplay.Login
{
    public interface IAuthActionsProcessor
    {
        void Process(DeviceAuthAction action, AuthActionsChain actions);

        void RestoreState();
        void SaveState();
    }
}
