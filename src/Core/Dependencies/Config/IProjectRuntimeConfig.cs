namespace Assets.Core.Dependencies.Config
{
    /// <summary>
    /// Marks a config object that is loaded at run time from Resources/Config/.
    /// </summary>
    public interface IProjectRuntimeConfig
    {
    }
}
