/*
 * Builds its own ViralitySharingContext for the form chosen in Type.
 */
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Controls;
using UnityEngine;
using Assets.Mobile.ViewModel.Base.Forms.Virality;

namespace Assets.Mobile.Views.Base.Controls
{
    class ViralitySharingControl : BaseView
    {
        public FormType Type = FormType.QuestsForm;
        protected override void Awake()
        {
            // The context must be assigned before base.Awake runs, so the base view already has it
            // during its own setup.
            Context = new ViralitySharingContext(Type);
            base.Awake();
        }
    }
}
