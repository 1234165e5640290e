/*
 * Base for buying scene objects. Validate checks the object against its type, the feature flags
 * for instant buying, its visibility, saleability, level, broken state and buyable status. It then
 * works out the black market pack items required for the object's next level and checks that the
 * user holds them. PreEdit removes those pack items, Edit applies tournament point changes from
 * the Output, and Undo adds the same pack items back. PreEdit and Undo reuse the pack map computed
 * in Validate, so all three must run on the same instance.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;
using Json;
using Common = Assets.Core.Model.Gameplay.Common;
using Errors = Assets.Core.Model.Common.Errors;

namespace Assets.Core.Model.Gameplay.Shop.Commands
{
    public abstract class BuyCmd : UserEditCmd<BuyCmd.Input, BuyCmd.Output>
    {
        public class Input
        {
            [JsonAttribute("o")]
            public SceneObject SceneObject;
            
            [JsonAttribute("n")]
            public bool BuyInstantly;
        }

        public class Output
        {
            [JsonAttribute("i")]
            public long Id;

            [JsonAttribute("p")]
            public Resources Price;
            
            [JsonAttribute("c")]
            public int ConstructionBlockPrice;

            [JsonAttribute("t")]
            public DateTime? Time;

            [JsonAttribute("f")]
            public DateTime? FinishTime;

            [JsonAttribute("g")]
            public List<TournamentStatistics> TournamentUserPointsDiff;
        }

        /// <summary>
        /// Pack requirements from Validate; PreEdit removes this same map and Undo re-adds it.
        /// </summary>
        private Dictionary<int,int> _removedPackTypes;

        protected BuyCmd()
        {
            EventCategory = EventCategory.Shop;            
        }

        protected override void Validate(UserReadGuard user, Input input)
        {
            SceneObject so = input.SceneObject;

            // Structural checks run first so the later checks can read the type and infos.
            ValidateObject(so);

            // Instant buying also needs the feature flag for the object's kind; see
            // IsInstantBuyAvailable.
            if (input.BuyInstantly && !IsInstantBuyAvailable(so))
            {
                throw new Errors.ClientLogicException("Instant buying is not available");
            }

            if (so.GraphicsInfo != null && so.GraphicsInfo.IsHidden)
                    throw new Errors.ClientLogicException(Errors.ErrorCode.Generic_ObjectsDataMismatch, "Invalid object data");

            if (so.Type.SaleableInfo == null)
                    throw new Errors.ClientLogicException(Errors.ErrorCode.Shop_ObjectCannotBeBought, "Object cannot be bought");

            // An object with a negative Id that already has a construction level above 0 is
            // rejected unless its type is a technology.
            if (so.Id < 0 && so.ConstructionInfo != null && (so.ConstructionInfo.Level > 0) && so.Type.TechnologyInfo == null)
                    throw new Errors.ClientLogicException(Errors.ErrorCode.Generic_ObjectsDataMismatch, "Invalid object data");

            // A building whose type can be broken cannot be bought while the object is marked
            // broken.
            if (so.Type.IsBuilding && so.Type.BuildingInfo.CanBeBroken && so.BuildingInfo.Broken)
                 throw new Errors.ClientLogicException(Errors.ErrorCode.Generic_ObjectsDataMismatch, "Invalid object data");

            // Normal and instant buying each check their own status, and either one must be
            // CanBeBought.
            if ((!input.BuyInstantly && so.Buyable.Status != Users.BuyableStatus.CanBeBought)
                || (input.BuyInstantly && so.Buyable.StatusForInstantBuying != Users.BuyableStatus.CanBeBought))
            {
                throw new Errors.ClientLogicException(
                    Errors.ErrorCode.Shop_ObjectCannotBeBought,
                    "Buy validation failed (error {0})",
                    so.Buyable.Status);
            }

            // Requirements are for Level + 1, the level the purchase produces; for example, a
            // level 0 object is checked against level 1 packs.
            _removedPackTypes = user.Shop.GetBlackMarketPacksPrice(input.SceneObject.Type, input.SceneObject.Level + 1);

            if (!user.BlackMarket.HasPackItems(_removedPackTypes))
            {
                throw new Errors.ClientLogicException(
                    Errors.ErrorCode.Shop_NotEnoughItems,
                    "Not enough construction items");
            }
        }

        protected override void PreEdit(UserEditGuard user, Input input)
        {
            // HasPackItems already passed in Validate for this map.
            user.BlackMarket.TryRemovePackItems(_removedPackTypes);
        }

        protected override void Edit(UserEditGuard user, Input input, Output output)
        {
            user.GlobalEvents.ApplyTournamentStatistics(output.TournamentUserPointsDiff);
        }

        protected override bool Undo(UserEditGuard user, Input input)
        {
            user.BlackMarket.AddPackItems(_removedPackTypes);
            return false;
        }

        private static void ValidateObject(SceneObject so)
        {
            ValidateType(so);
            ValidateInfos(so);
        }

        /// <summary>
        /// Checks that the type exists and that each of the building, troops, technology and
        /// drawing infos is present on the object exactly when the type defines it.
        /// </summary>
        public static void ValidateType(SceneObject so)
        {
            Common.SceneObjectTypes.SceneObjectType type = so.Type;
            if (type == null)
                throw new Errors.ClientLogicException(Errors.ErrorCode.Generic_ObjectTypeMismatch, "Type not founde");

            ValidateTypeInfo(type.BuildingInfo, so.BuildingInfo, "building");
            ValidateTypeInfo(type.TroopsInfo, so.TroopsInfo, "troops");
            ValidateTypeInfo(type.TechnologyInfo, so.TechnologyInfo, "technology");
            ValidateTypeInfo(type.DrawingInfo, so.DrawingInfo, "drawing");
        }

        /// <summary>
        /// Presence must match both ways: a type with troops info needs an object with troops info,
        /// and an object carrying troops info whose type has none is rejected as redundant.
        /// </summary>
        private static void ValidateTypeInfo(object typeInfo, object objInfo, string infoName)
        {
            if (typeInfo != null && objInfo == null)
                throw new Errors.ClientLogicException(Errors.ErrorCode.Generic_ObjectTypeMismatch, "The object (" + infoName + ") contains no object information");

            if (typeInfo == null && objInfo != null)
                throw new Errors.ClientLogicException(Errors.ErrorCode.Generic_ObjectTypeMismatch, "The object (not a " + infoName + ") contains redundant object information");
        }

        /// <summary>
        /// Only troops info has its contents checked.
        /// </summary>
        public static void ValidateInfos(SceneObject so)
        {
            ValidateInfo(so.TroopsInfo);
        }

        private static void ValidateInfo(TroopsObjInfo troopsInfo)
        {
            if (troopsInfo == null)
            {
                return;
            }

            // A troops object must carry a positive count, so 0 or a negative count is rejected.
            if (troopsInfo.Count <= 0)
                throw new Errors.ClientLogicException(Errors.ErrorCode.Generic_TroopsWrongCount, "Object troops information contains invalid count value");
            return;
        }

        /// <summary>
        /// Each object kind has its own feature flag. Kinds other than building, technology and
        /// troops return false, so an instant purchase of them fails validation.
        /// </summary>
        private bool IsInstantBuyAvailable(SceneObject so)
        {
            if (so.IsBuilding)
            {
                return AppModel.Settings.Features.InstantBuyingEnabled;
            }
            else if (so.IsTechnology)
            {
                return AppModel.Settings.Features.InstantTechBuyingEnabled;
            }
            else if(so.IsTroops)
            {
                return AppModel.Settings.Features.InstantTroopsBuyingEnabled;
            }

            return false;
        }
    }
}
