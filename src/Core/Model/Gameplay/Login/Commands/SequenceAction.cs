/*
 * Three outcomes numbered 0 to 2 by position; Proceed = 0 is the default.
 */
namespace Assets.Core.Model.Gameplay.Login.Commands
{
    public enum SequenceAction
    {
        Proceed,
        Stop,
        Rollback
    }
}
