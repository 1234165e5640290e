/*
 * Wizard step client that finds the raid location view at the map's current position, turns its
 * pointer on, and turns the pointer off when that location is destroyed or when this client is
 * disabled. Awake throws if the map view or its raids controller is not assigned.
 * RunImplementation starts a coroutine that polls for the target, because the view may not exist
 * yet.
 */
using System;

using Assets.Core.Views.Base.Common.Misc;
using Assets.Mobile.Views.Base.Controls.Wizard;
using Assets.Mobile.Views.Base.Controls.Wizard.Clients;
using Assets.Mobile.Views.NGUI.Controls.MainScene.Map.Raids;
using Assets.Mobile.Views.NGUI.Controls.MainScene.Map;

using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Wizard.Helpers
{
    public class WizardLocationsHelperNGUI : WizardStepClient
    {
        public NGUIGlobalMapView MapView;
        private GlobalMapRaidLocationView _target;

        protected void Awake()
        {
            if (MapView == null)
            {
                throw new Exception("WizardLocationsHelper.MapView required!");
            }

            if (MapView.Raids == null)
            {
                throw new Exception("WizardLocationsHelper.GlobalMapRaidLocationsController required!");
            }

        }

        protected override void OnDisabled()
        {
            // If no target was found, there is no handler or pointer to undo.
            if (
                _target == null ||
                _target.Context == null
            )
            {
                return;
            }

            _target.Context.IsDestroyed.OnChange -= SwitchAfterDestroing;
            _target.Context.TogglePointer(false);

        }


        protected override void RunImplementation(Action callback)
        {
            // The coroutine does the step's work; the callback is not passed on.
            StartCoroutine(GetTargetWithDelay());
        }

        private System.Collections.IEnumerator GetTargetWithDelay()
        {
            if (!SingletonBehavior<WizardManager>.Instance.HasActiveWizard)
            {
                yield break;
            }
            int waitingLimit = 0;
            // Up to 10 lookups, each followed by a 0.5 second wait, so the search gives up after
            // about 5 seconds with no error.
            while (waitingLimit < 10)
            {
                // Matches a raid view by comparing its position value with the map's current
                // position using Equals.
                _target = MapView.Raids.FindView(l => l.Position.Value.Equals(MapView.Context.CurrentPosition.Value));
                if (_target != null)
                {
                    break;
                }

                yield return new WaitForSeconds(0.5f);

                waitingLimit++;
            }
            
            if (_target == null)
            {
                yield break;
            }

            _target.Context.TogglePointer(true);
            // Subscribing here lets SwitchAfterDestroing clear the pointer once the location is
            // destroyed.
            _target.Context.IsDestroyed.OnChange += SwitchAfterDestroing;
        }

        private void SwitchAfterDestroing()
        {
            // OnChange fires on any change, so the handler acts only when IsDestroyed has become
            // true.
            if (
                _target == null ||
                !_target.Context.IsDestroyed.Value
            )
            {
                return;
            }

            _target.Context.TogglePointer(false);
            _target.Context.IsDestroyed.OnChange -= SwitchAfterDestroing;
        }


    }
}
