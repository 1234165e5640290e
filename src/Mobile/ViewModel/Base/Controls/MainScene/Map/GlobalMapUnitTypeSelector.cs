/*
 * Empty Unity component with no fields or behaviour.
 */
using Assets.Core.Model.Gameplay.Units;
using UnityEngine;


namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Map {
    class GlobalMapUnitTypeSelector : MonoBehaviour {
    }
}
