/*
 * A module-loader binding for building previews. It looks up an id through the helper and skips
 * loading when the id is "0". For ids named in BuildingsWithDifferentPreviews, it appends "#" to
 * the value before the base loader gets it.
 */
using System.Collections.Generic;
using Assets.Core.Views.Base.Common.Managing;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Core.Views.UnityUI.Bindings
{
    [PublicAPI]
    public class UUIBuildingPreviewLoaderBinding: ModuleLoaderBinding
    {
        [Space(10)] public List<string> BuildingsWithDifferentPreviews; 


        protected override void OnEnabled()
        {
            // The refresh on enable runs only while ModuleLoader.Instance is null.
            if (ModuleLoader.Instance == null)
            {
                OnChange();
            }
        }

        protected override void ApplyNewValue(string newValue)
        {
            var remoteId = _helper.GetValue();
            // The id "0" stops the call before the base ApplyNewValue, so nothing is loaded at
            // all.
            if (remoteId.Equals("0")) return;
            if (BuildingsWithDifferentPreviews.Contains(remoteId))
            {
                // A listed id such as "12" turns the value "house" into "house#" before the base
                // class receives it.
                newValue += "#";
            }
            base.ApplyNewValue(newValue);
        }
    }
}
