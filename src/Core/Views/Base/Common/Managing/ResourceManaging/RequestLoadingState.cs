/*
 * Request lifecycle: NotStarted (0, the default), Processed and Finished.
 */
namespace Assets.Core.Views.Base.Common.Managing.ResourceManaging
{
    public enum RequestLoadingState
    {
		NotStarted, Processed, Finished
    }
}
