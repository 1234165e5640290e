/*
 * Hands out a new SocialPathBuilder, with its default prefab folders, on each GetbPathBuilder
 * call.
 */
namespace Assets.Core.Views.Base.Common.Managing.ResourceManaging
{
    public class SocialFactory : IPathBuilderFactory
    {
        public IPathBuilder GetbPathBuilder()
        {
            return new SocialPathBuilder();
        }
    }
}
