/*
 * Fills one troop group section. It takes a localized title and an icon from the group id, and
 * builds one child entry per kind id listed in the general params, each holding only that kind's
 * troops. Visibility depends on whether the group has any troops at all.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;
using JetBrains.Annotations;

namespace Assets.Mobile.ViewModel.Base.Forms.TroopsInfo.TroopsClassification
{
    public class TroopsGroupIdContext : SimpleContext, ISettableContext2<TroopsGroupIdContext.Params>
    {
        /// <summary>
        /// Params is a struct, so each copy made while building the per-kind list can swap out
        /// Troops without changing the caller's data.
        /// </summary>
        public struct Params
        {
            public TroopsContext.Params GeneralParams;
            [CanBeNull] public Dictionary<SceneObjectType, TroopsCount> Troops;
            public TroopsGroupId GroupId;
            public TroopMutationType TroopMutationType;
            public string HeaderText;
        }

        public readonly BoolProperty IsVisible = new BoolProperty();
        public readonly StringProperty GroupTitle = new StringProperty();
        public readonly IntProperty GroupIconId = new IntProperty();
        public readonly ContextList<TroopsKindIdContext> TroopsKindsList = new ContextList<TroopsKindIdContext>();

        public void Set(UserReadGuard user, Params data)
        {
            GroupTitle.SetLocalizedValue(TroopsLocalizationHelper.GetTroopsGroupIdTitle(data.GroupId));
            GroupIconId.Set((int)TroopsHelper.GetTroopsGroupIconId(data.GroupId));

            // The child list is given a lazily evaluated sequence, so the per-kind filtering runs
            // as that sequence is enumerated.
            TroopsKindsList.Set(user, GetTroopsKindIdParametersList(data));

            // A null or empty troop dictionary hides the whole group. The check uses all of the
            // group's troops, not each kind's share.
            IsVisible.Set(data.Troops != null && data.Troops.Any());
        }

        /// <summary>
        /// Each yield returns a copy of the struct, so every entry keeps its own Troops filtered
        /// from the original data.Troops. For example, two kind ids yield two entries that share
        /// all other fields.
        /// </summary>
        private static IEnumerable<Params> GetTroopsKindIdParametersList(Params data)
        {
            Params newData = data;

            foreach (var kindId in data.GeneralParams.KindIdTypes)
            {
                newData.Troops = TroopsSortingHelper.GetTroopsByKindId(data.Troops, kindId);
                yield return newData;
            }
        }
    }
}
