/*
 * Reassigns every material on a loaded GameObject to the shader that Shader.Find returns for its
 * current shader's name. Materials are gathered into one set from all child renderers, including
 * inactive ones, plus subclass extras and trail renderer data.
 */
using System.Collections.Generic;
using PigeonCoopToolkit.Effects.Trails;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.Core.Views.Base.Common
{
    public class EditorMissingShaderFixer
    {
        /// <summary>
        /// Subclasses can add materials that do not come from Renderer or trail components. The
        /// base class adds none.
        /// </summary>
        protected virtual HashSet<Material> GetExtraMaterials(GameObject go)
        {
            return new HashSet<Material>();
        }

        public void FixMissingShaderInEditor(Object loadedObject)
        {
            var loadedGo = loadedObject as GameObject;
            if (loadedGo == null)
            {
                return;
            }

            var materials = new HashSet<Material>();
            var renderers = loadedGo.GetComponentsInChildren<Renderer>(true);
            foreach (var renderer in renderers)
            {
                if (renderer.sharedMaterial != null)
                {
                    materials.Add(renderer.sharedMaterial);
                }

                if (renderer.sharedMaterials != null)
                {
                    // sharedMaterials can hold null slots, and the set keeps one null. The loop
                    // below filters it out with !mat.
                    foreach (var mat in renderer.sharedMaterials)
                    {
                        materials.Add(mat);
                    }
                }
            }

            var extraMaterials = GetExtraMaterials(loadedGo);

            foreach (var mat in extraMaterials)
            {
                materials.Add(mat);
            }

            var trails = loadedGo.GetComponentsInChildren<TrailRenderer_Base>(true);
            foreach (var trail in trails)
            {
                if (trail.TrailData.TrailMaterial)
                {
                    materials.Add(trail.TrailData.TrailMaterial);
                }
            }

            foreach (var mat in materials)
            {
                if (!mat || mat.shader == null || string.IsNullOrEmpty(mat.shader.name))
                {
                    continue;
                }

                // Looks up the shader by name and reassigns it only when one is found. A null
                // result leaves the material untouched.
                var shader = Shader.Find(mat.shader.name);
                if (shader != null)
                {
                    mat.shader = shader;
                }
            }
        }
    }
}
