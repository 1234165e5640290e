/*
 * Supplies an IPathBuilder through GetbPathBuilder.
 */
namespace Assets.Core.Views.Base.Common.Managing.ResourceManaging
{
    public interface IPathBuilderFactory
    {
        IPathBuilder GetbPathBuilder();
    }
}
