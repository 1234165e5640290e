using System;

namespace Assets.Core.Views.Base.Common.Managing.ResourceManaging
{
    /// <summary>
    /// Base of the path builders: the form and popup folders, and the naming of a type's prefab.
    /// </summary>
    public class SfmPathBuilder
    {
        protected readonly string FormPath;
        protected readonly string PopupPath;

        public SfmPathBuilder(string formPath, string popupPath)
        {
            FormPath = formPath;
            PopupPath = popupPath;
        }

        /// <summary>
        /// The value's name, with underscores as folders: A_B gives "A/B".
        /// </summary>
        protected static string Convert(Enum value)
        {
            return value.ToString().Replace("_", "/");
        }
    }
}
