/*
 * Positions a preview camera from stored states chosen by a building id and a level. The numeric
 * value selects the StatesSet whose BuildingId matches it. The bound level then picks the state
 * with the highest Level that does not exceed it, and that state's position, rotation, field of
 * view and clip planes are applied. A change of either the id or the level reruns the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Views.Base.Common.Bindings.Geometry;
using Json;
using UnityEngine;

namespace Assets.Core.Views.UnityUI.Bindings.UI
{
    [Serializable]
    public class CameraState
    {
        [JsonAttribute] public int Level;
        [JsonAttribute] public int FieldOfView;
        [JsonAttribute] public float NearClipPlane;
        [JsonAttribute] public float FarClipPlane;
        /// <summary>
        /// Position and Rotation carry no JSON attribute, and their components live in these six
        /// marked floats. StoreData and RestoreData copy the data between the two forms.
        /// </summary>
        [JsonAttribute] private float pX;
        [JsonAttribute] private float pY;
        [JsonAttribute] private float pZ;

        [JsonAttribute] private float rX;
        [JsonAttribute] private float rY;
        [JsonAttribute] private float rZ;

        public Vector3 Position;
        public Vector3 Rotation;

        public void StoreData()
        {
            pX = Position.x;
            pY = Position.y;
            pZ = Position.z;

            rX = Rotation.x;
            rY = Rotation.y;
            rZ = Rotation.z;
        }

        /// <summary>
        /// ApplyNewValue reads only Position and Rotation, so states loaded from JSON need this
        /// call before they are used.
        /// </summary>
        public void RestoreData()
        {
            Position = new Vector3(pX, pY, pZ);
            Rotation = new Vector3(rX, rY, rZ);
        }
    }

    [Serializable]
    public class StatesSet
    {
        [JsonAttribute] public int BuildingId;
        [JsonAttribute] public List<CameraState> States;
    }

    public class UUIPreviewCameraStatesBinding : NumericBinding
    {
        public BindingPath LevelPath;
        public Camera PreviewCamera;
        public List<StatesSet> States;

        private Property<int> _level;

        protected override void RegisterPaths()
        {
            // LevelPath is registered before the base path, and Bind likewise resolves the level
            // first.
            RegisterPath(ref LevelPath);
            base.RegisterPaths();
        }

        protected override void Bind()
        {
            _level = FindProperty<int>(LevelPath);

            if (_level != null)
            {
                _level.OnChange += LevelChanged;
            }

            base.Bind();
        }

        protected override void Unbind()
        {
            if (_level != null)
            {
                _level.OnChange -= LevelChanged;
            }
            base.Unbind();
        }

        protected override void ApplyNewValue(double val)
        {
            if (PreviewCamera == null)
            {
                return;
            }

            // The epsilon tolerance makes this an exact match, so id 12 must equal BuildingId 12.
            // The first matching set wins.
            var states = States.FirstOrDefault(s => Math.Abs(s.BuildingId - val) <= (double.Epsilon));

            if (states == null)
            {
                return;
            }

            int bestLevel = -1;
            int targetIndex = -1;

            int pLevel = _level.Value;
            // Only levels of 0 or more can be chosen here, because bestLevel starts at -1. For
            // ties, the strict comparison keeps the first state.
            for (int i = 0; i < states.States.Count; i++)
            {
                if (pLevel < states.States[i].Level)
                {
                    continue;
                }

                if (bestLevel >= states.States[i].Level)
                {
                    continue;
                }
                bestLevel = states.States[i].Level;
                targetIndex = i;
            }

            // With levels [1, 5, 10], level 7 picks the state at level 5. Level 0 matches nothing
            // and falls back to the first state.
            var state = targetIndex == -1
                ? states.States[0]
                : states.States[targetIndex];

            if (state == null)
            {
                return;
            }

            PreviewCamera.transform.localPosition = state.Position;
            PreviewCamera.transform.localRotation = Quaternion.Euler(state.Rotation);

            PreviewCamera.fieldOfView = state.FieldOfView;
            PreviewCamera.nearClipPlane = state.NearClipPlane;
            PreviewCamera.farClipPlane = state.FarClipPlane;
        }

        /// <summary>
        /// Reapplies the current building id so the state is chosen again for the new level.
        /// </summary>
        private void LevelChanged()
        {
            ApplyNewValue(GetNumericValue());
        }
    }
}
