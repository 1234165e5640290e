/*
 * Date display modes with explicit values 2 to 6; Single is 2 even though it is declared last.
 */
namespace Assets.Core.Model.Common
{
    public enum DateFormatModes
    {
        Short = 3,
        ThreeValues = 4,
        WithoutSeconds = 5,
        Full = 6,
        Single = 2
    }
}
