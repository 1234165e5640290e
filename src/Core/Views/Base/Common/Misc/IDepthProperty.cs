/*
 * Exposes a read-write integer Depth.
 */
namespace Assets.Core.Views.Base.Common.Misc
{
    public interface IDepthProperty
    {
        int Depth { get; set; }
    }
}
