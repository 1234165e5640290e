/*
 * Keeps a static registry of animation groups keyed by the integer value of their animation type,
 * filled in Awake and emptied in OnDestroy.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Dependencies.Logging;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Controls
{
    public class UnitAnimationsGroups : MonoBehaviour
    {
        public enum AnimationTypeList
        {
            Recon,
            Pikeman,
            Cavalry,
            Lich,
            Dragon,
            TradeCar
        }
        public static readonly Dictionary<int, UnitAnimationsGroups> Groups = new Dictionary<int, UnitAnimationsGroups>();

        public AnimationTypeList Type;
        public List<int> Ids = new List<int>(1);

        protected void Awake()
        {
            // Indexer assignment keeps one entry per Type: a later instance with the same Type
            // replaces the earlier one.
            Groups[(int)Type] = this;
        }

        protected void OnDestroy()
        {
            // Removes the key for this Type whichever instance it currently holds.
            Groups.Remove((int)Type);
        }

    }
}
