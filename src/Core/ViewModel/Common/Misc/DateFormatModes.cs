namespace Assets.Core.ViewModel.Common.Misc
{
    /// <summary>
    /// Values start at 2 and are explicit, so reordering members changes nothing.
    /// </summary>
    public enum DateFormatModes
    {
        Single = 2, //4h
        Short = 3, //4h 35m
        ThreeValues = 4, //4h 35m 35s
        WithoutSeconds = 5,
        Full = 6, //4h 35m 35s
    }
}
