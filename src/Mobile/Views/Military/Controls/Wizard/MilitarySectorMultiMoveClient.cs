/*
 * Wizard move client whose target is the first entry in Targets with no SectorBuildingControl in
 * its children. A found view is cached, but a null result is not, so the search runs again on each
 * read until a match appears. target returns null when no view matches.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector;
using Assets.Mobile.Views.UnityUI.Controls.Sector;
using Assets.Core.Views.Base.Common;
using UnityEngine;
using Assets.Mobile.Views.Base.Controls.MainScene.Sector;
using Assets.Mobile.Views.Base.Controls.MainScene.Sector.Building;
using Assets.Mobile.Views.Base.Popups;

namespace Assets.Mobile.Views.Military.Controls.Wizard
{
    public class MilitarySectorMultiMoveClient : MilitaryWizardStepSectorMoveClient
    {
        public List<UUISectorBuildingView> Targets;
        private UUISectorBuildingView _targetView;

        protected override GameObject target
        {
            get { return targetView == null ? null : targetView.gameObject; }
        }
        protected override UUISectorBuildingView targetView
        {
            get
            {
                return _targetView ?? (_targetView = Targets.FirstOrDefault(t => t.GetComponentInChildren<SectorBuildingControl>() == null));
            }
        }
    }
}
