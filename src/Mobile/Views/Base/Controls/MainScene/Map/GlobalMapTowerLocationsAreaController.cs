/*
 * Keeps the tower areas object active only while the bound map context has at least one tower
 * location. Bind subscribes to the context's TowerLocations set and refreshes at once, and every
 * later change to that set refreshes again. Unbind drops both the subscription and the reference.
 */
namespace Assets.Mobile.Views.Base.Controls.MainScene.Map
{
    using System.Collections.Generic;
    using Assets.Core.ViewModel.Common.Contextes.Core;
    using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
    using UnityEngine;

    /// <summary>
    /// Shows the tower areas layer of the map while the bound map has tower locations.
    /// </summary>
    public class GlobalMapTowerLocationsAreaController : MonoBehaviour
    {
        public GameObject AreasRoot;

        private ObservableSetBase<GlobalMapTowerLocationContext> _towers;

        public void Bind(BaseGlobalMapContext context)
        {
            _towers = context.TowerLocations;
            _towers.Changed += OnTowersChanged;
            UpdateAreas();
        }

        public void Unbind(BaseGlobalMapContext context)
        {
            if (_towers != null)
            {
                _towers.Changed -= OnTowersChanged;
            }
            // With no set held, UpdateAreas hides the areas whatever the context still contains.
            _towers = null;
            UpdateAreas();
        }

        private void OnTowersChanged(IEnumerable<GlobalMapTowerLocationContext> added, IEnumerable<GlobalMapTowerLocationContext> removed)
        {
            UpdateAreas();
        }

        private void UpdateAreas()
        {
            if (AreasRoot != null)
            {
                // An empty set, or no set at all, hides the layer; one tower or more shows it.
                AreasRoot.SetActive(_towers != null && _towers.Count > 0);
            }
        }
    }
}
