/*
 * Registers each entry of Paths, or nothing when the list is null.
 */
using System.Collections.Generic;

namespace Assets.Core.Views.Base.Common.Bindings.Core
{
    public abstract class MultiBinding : BaseBinding
    {
        public List<BindingPath> Paths;
        
        protected override void RegisterPaths()
        {
            if (Paths == null)
                return;

            for (int i = 0; i < Paths.Count; ++i)
            {
                var path = Paths[i];
                // A list element can't be passed by ref, so the path is copied out and written
                // back after registration.
                RegisterPath(ref path);
                Paths[i] = path;
            }
        }
    }
}
