/*
 * UrgentMessage = 0, which is the default, and News = 1.
 */
namespace Assets.Core.Model.Gameplay.Messages.Data
{
    public enum GlobalMessageType
    {
	    UrgentMessage = 0,
        News = 1
    }
}
