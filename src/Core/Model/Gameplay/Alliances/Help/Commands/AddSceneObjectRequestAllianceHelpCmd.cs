/*
 * Creates an alliance help request for a building, technology or inventory item that is under
 * construction. Either constructor reduces its argument to an object id inside an Input. Validate
 * resolves the object, checks that it is under construction, that the sector has a consulate above
 * level 0, and that the same level was not already requested, and it keeps the object and
 * consulate in fields. BuildRequest and PreEdit read those fields, so Validate must run first.
 * PreEdit records what it changed in _request, _added and _prev so that Undo can reverse it.
 */
using System;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Alliances.Help.Data;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Normalization;

namespace Assets.Core.Model.Gameplay.Alliances.Help.Commands
{
    /// <summary>
    /// Builds/Upgrades
    /// </summary>
    public class AddSceneObjectRequestAllianceHelpCmd : BaseAddRequestAllianceHelpCmd
    {
        /// <summary>
        /// Not a command parameter!
        /// Note. an object must be still constructed at SceneObjectService.Save() moment!
        /// </summary>
        private SceneObject _sceneObject;

        /// <summary>
        /// Not a command parameter!
        /// </summary>
        private SceneObject _consulate;

        // Results of the command
        private UserAllianceHelpRequest _request;
        /// <summary>
        /// PreEdit sets one of these: _added for a newly created requested-object entry, or _prev
        /// for a copy of an existing entry taken before its level was overwritten.
        /// </summary>
        private AllianceHelpUpgradableObjectInfo _prev = null;
        private AllianceHelpUpgradableObjectInfo _added = null;

        // Constructors over 1) UserRef<SceneObject> form 2) SceneObject.Id form
        public AddSceneObjectRequestAllianceHelpCmd(UserRef<SceneObject> soRef, Boolean important, String description,
                                                    AllianceHelpRequestTypeId requestTypeId)
            : base(BuildInput(soRef, important, description, requestTypeId))
        {
        }

        public AddSceneObjectRequestAllianceHelpCmd(Int64 objId, Boolean important, String description,
                                                    AllianceHelpRequestTypeId requestTypeId)
            : base(BuildInput(objId, important, description, requestTypeId))
        {
        }

        /// <summary>
        /// Rejects a null reference, then resolves the referenced object under a read guard from
        /// ReadUserOrUseCurrent and delegates to the id overload.
        /// </summary>
        private static Input BuildInput(UserRef<SceneObject> soRef, Boolean important, String description,
                                        AllianceHelpRequestTypeId requestTypeId)
        {
            if (soRef.IsNull)
            {
                throw new ArgumentNullException("soRef");
            }
            using (UserReadGuard user = AppModel.ReadUserOrUseCurrent())
            {
                return BuildInput(soRef.Get(user).Id, important, description, requestTypeId);
            }
        }

        private static Input BuildInput(Int64 objectId, Boolean important, String description,
                                        AllianceHelpRequestTypeId requestTypeId)
        {
            return new Input
                       {
                           TypeId = requestTypeId,
                           Important = important,
                           Description = description,
                           UpgradableObjectId = objectId
                       };
        }

        protected override void Validate(UserReadGuard user, Input input)
        {
            base.Validate(user, input);

            // Building validation
            _sceneObject = GetUpgradableObject(user, input.UpgradableObjectId, input.TypeId);
            if (_sceneObject == null)
            {
                throw new ClientLogicException(ErrorCode.AllianceHelp_ObjectNotFound, "Object is not found");
            }
            // Both times must be set; if either is null, the object is treated as not under
            // construction.
            if (_sceneObject.ConstructionInfo.ConstructionStartTime == null
                || _sceneObject.ConstructionInfo.ConstructionFinishTime == null)
            {
                throw new ClientLogicException(ErrorCode.AllianceHelp_ObjectIsNotUnderConstruction,
                                               "Object is not under construction");
            }

            // Consulate existence
            _consulate = user.Sector.GetBuildingByType(101);
            // A consulate that exists at level 0 is rejected the same way as a missing one.
            if (_consulate == null || _consulate.Level == 0)
            {
                throw new ClientLogicException(ErrorCode.AllianceHelp_ConsulateIsRequiredToCreateRequest,
                                               "It's impossible to add request without a consulate");
            }
            AllianceHelpUpgradableObjectInfo duplicate =
                user.Alliance.Help.FindRequestedUpgradableObject(input.UpgradableObjectId.Value,
                                                                 GetObjectKindId(_sceneObject));
            // An existing entry blocks the request only when its level equals the object's current
            // level. For example, an entry at level 3 still allows a request for the object at
            // level 4.
            if (duplicate != null && duplicate.Level == _sceneObject.Level)
            {
                throw new ClientLogicException(ErrorCode.AllianceHelp_CanNotCreateRequestForTheSameObjectLevelAgain,
                                               "Can not create request for the same object level again");
            }
        }

        protected override UserAllianceHelpRequest BuildRequest(UserEditGuard user, Input input)
        {
            UserAllianceHelpRequest request = base.BuildRequest(user, input);
            // The request expires when construction finishes; Validate has already ensured this
            // value is non-null.
            request.ValidTill = _sceneObject.ConstructionInfo.ConstructionFinishTime.Value;

            UpgradableObjectKindId? upgradableObjectId = GetObjectKindId(_sceneObject);
            // This is reached only for an object that is not a building, technology or inventory
            // item.
            if (upgradableObjectId == null)
            {
                throw new ClientLogicException(ErrorCode.AllianceHelp_RequestTypeIsNotFound,
                                               "Wrong scene object type (" + _sceneObject.TypeId + ") specified.");
            }
            // IsInventoryItemDestruction is not set here, so it stays null, and that null is what
            // PreEdit copies into the requested-object entry.
            request.UpgradableObjectInfo = new AllianceHelpObjUpgradableObjectInfo
                                               {
                                                   ObjId = input.UpgradableObjectId.Value,
                                                   ObjLevel = _sceneObject.Level,
                                                   TypeId = _sceneObject.TypeId,
                                                   KindId = upgradableObjectId.Value,
                                                   ConsulateLevel = _consulate.Level
                                               };

            return request;
        }

        protected override void PreEdit(UserEditGuard user, Input input)
        {
            // The request is built again from the Validate results and kept in _request so that
            // Undo can remove it.
            _request = BuildRequest(user, input);

            // Add response to alliance - it's a response for undo
            AllianceHelpUpgradableObjectInfo duplicate =
                user.Alliance.Help.FindRequestedUpgradableObject(input.UpgradableObjectId.Value,
                                                                 GetObjectKindId(_sceneObject));
            // With no entry yet, a new one is added and kept in _added. Otherwise the existing
            // entry is copied into _prev and its level is set in place; for example, level 3
            // becomes 4 while _prev keeps 3.
            if (duplicate == null)
            {
                user.Alliance.Help.AddRequestedSceneObject(
                    _added = new AllianceHelpUpgradableObjectInfo(_request.UpgradableObjectInfo.ObjId,
                                                                  _request.UpgradableObjectInfo.KindId,
                                                                  _request.UpgradableObjectInfo.ObjLevel,
                                                                  _request.UpgradableObjectInfo.
                                                                      IsInventoryItemDestruction));
            }
            else
            {
                // Clone is a memberwise copy, and all the entry's fields are value types, so later
                // level changes do not affect _prev.
                _prev = duplicate.Clone();
                duplicate.Level = _request.UpgradableObjectInfo.ObjLevel;
            }

            // Add Request to alliance and user
            user.Alliance.Help.AddUserRequest(_request);

            // OnChanged is enqueued only after both the entry and the request are in place.
            user.Alliance.Help.OnChanged.Enqueue();
        }

        protected override Boolean Undo(UserEditGuard user, Input input)
        {
            // Remove, what was added
            if (_added != null)
            {
                user.Alliance.Help.RemoveRequestedSceneObject(_added.ObjectId);
            }
            // Restore the previous state of the response
            if (_prev != null)
            {
                // The changed entry is removed by id and the saved copy is added back, which
                // restores its old level.
                user.Alliance.Help.RemoveRequestedSceneObject(_prev.ObjectId);
                user.Alliance.Help.AddRequestedSceneObject(_prev);
            }
            // Remove the Request
            user.Alliance.Help.UndoAddUserRequest(_request);

            user.Alliance.Help.OnChanged.Enqueue();

            return false;
        }

        /// <summary>
        /// The id means something different for each request type: a building id in the sector, a
        /// technology key cast to int, or an inventory item id. Both inventory request types share
        /// one lookup. A null id or any other type yields null, which Validate reports as not
        /// found.
        /// </summary>
        protected SceneObject GetUpgradableObject(UserReadGuard user, Int64? id, AllianceHelpRequestTypeId requestTypeId)
        {
            if (id == null) return null;
            switch (requestTypeId)
            {
                case AllianceHelpRequestTypeId.Buildings:
                    return user.Sector.GetBuilding(id.Value);
                case AllianceHelpRequestTypeId.Technologies:
                    return user.Technologies[(int) id.Value];
                case AllianceHelpRequestTypeId.InventoryItemPowder:
                case AllianceHelpRequestTypeId.InventoryItemUpgrade:
                    return user.Inventory.GetInventoryItem(id.Value);
            }
            return null;
        }

        /// <summary>
        /// Checks building, then technology, then inventory item, and returns the first match or
        /// null. BuildRequest rejects a null result, while Validate and PreEdit pass it on to
        /// FindRequestedUpgradableObject.
        /// </summary>
        protected UpgradableObjectKindId? GetObjectKindId(SceneObject so)
        {
            if (so.IsBuilding)
            {
                return UpgradableObjectKindId.Building;
            }
            if (so.IsTechnology)
            {
                return UpgradableObjectKindId.Technology;
            }
            if (so.IsInventoryItem)
            {
                return UpgradableObjectKindId.InventoryItem;
            }
            return null;
        }
    }
}
