/*
 * Adviser kinds 0 to 5, with None = 0 as the default; IMessagesRepository filters reports by
 * these.
 */
namespace Assets.Core.Model.Gameplay.Messages
{
    public enum AdviserTypeId
    {
        None			= 0,
        Military		= 1,
        Trade			= 2,
        Diplomatic		= 3,
        Scientific		= 4,
        Administrative	= 5
    }
}
