/*
 * Sets an animation state that is given as a plain integer.
 */
namespace Assets.Core.Views.Base.Common.Animations
{
    public interface IStateSetter
    {
        void SetState(int state);
    }
}
