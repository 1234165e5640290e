/*
 * A queued user edit command with execute, undo and cancel steps, and a flag that marks it as a UI
 * blocker.
 */
namespace Assets.Core.Model.Network.GameServer
{
    public interface IUserEditCmdQueueable
    {
        bool IsUiBlocker { get; }

        void ExecuteImpl();

        void UndoImpl();

        void CancelImpl();
    }
}
