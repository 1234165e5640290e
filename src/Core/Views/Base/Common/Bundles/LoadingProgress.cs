/*
 * A Unity component whose Awake gives its base view a nested context object holding progress text,
 * a float progress value, size text and a flag, so other code can set these values on one object.
 */
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Bundles
{
    [AddComponentMenu("Braredex/Resources/Loading Progress")]
    public class LoadingProgress : BaseView
    {
        /// <summary>
        /// Created with the component and readonly, so one context instance serves the view for its
        /// whole life.
        /// </summary>
        private readonly LoadingContext _loadingContext = new LoadingContext();

        protected override void Awake()
        {
            base.Awake();

            // Assigned only after base.Awake() returns, so this runs after the base setup.
            Context = _loadingContext;
        }

        public class LoadingContext : SimpleContext
        {
            public readonly StringProperty ProgressText = new StringProperty();
            public readonly FloatProperty Progress = new FloatProperty();
            public readonly StringProperty SizeText = new StringProperty();
            public readonly BoolProperty ShowDownloadinProgress = new BoolProperty();
        }
    }
}
