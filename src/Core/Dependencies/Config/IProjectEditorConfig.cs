namespace Assets.Core.Dependencies.Config
{
    /// <summary>
    /// Marks a config object that only the editor may load.
    /// </summary>
    public interface IProjectEditorConfig
    {
    }
}
