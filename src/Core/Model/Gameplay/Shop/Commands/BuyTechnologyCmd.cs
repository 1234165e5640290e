/*
 * Starts research of a technology's next level, charging resources and, for a first level that
 * needs one, using up a collected drawing. PreEdit applies the purchase locally with a price it
 * computes itself. Edit then adopts the server's Id, times and price, refunds any difference and
 * schedules the research reminder. Undo reverses the PreEdit changes and refunds the full local
 * price. The _price and _drawing fields carry state from PreEdit to Edit and Undo.
 */
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using System;

namespace Assets.Core.Model.Gameplay.Shop.Commands
{
    public class BuyTechnologyCmd : BuyCmd
    {
        Resources _price;
        SceneObject _drawing;

        /// <summary>
        /// Rejects objects that are not technologies with ArgumentException before Init stores the
        /// input.
        /// </summary>
        public BuyTechnologyCmd(UserRef<SceneObject> sceneObjectRef, bool instantBuy = false)
        {
            using (var user = AppModel.ReadUser())
            {
                SceneObject sceneObject = sceneObjectRef.Get(user);

                if (!sceneObject.IsTechnology)
                {
                    throw new ArgumentException("!IsTechnology");
                }

                Init("Buy", new Input {SceneObject = sceneObject, BuyInstantly = instantBuy});
            }
        }

        protected override void PreEdit(UserEditGuard user, BuyCmd.Input input)
        {
            base.PreEdit(user, input);

            SceneObject technology = input.SceneObject;
            int levelToBuy = technology.Level + 1;

            // A technology at level 0 is not yet in the user's list, so buying level 1 adds it;
            // Undo removes it under the same condition.
            if (levelToBuy == 1)
            {
                user.Technologies.Add(technology);
            }

            // An instant purchase uses the object's instant boost price; otherwise the regular
            // price for levelToBuy applies.
            _price = input.BuyInstantly
                ? user.Shop.GetInstantObjectBoostPrice(technology, true)
                : user.Shop.GetPrice(technology.Type, levelToBuy, true);

            if (!user.Resources.IsEnough(_price))
            {
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enought money");
            }

            // Returns null unless the technology is at level 0 and requires a drawing type. Throws
            // when that drawing is missing or not collected.
            _drawing = GetDrawing(user, technology);

            if (_drawing != null)
            {
                _drawing.DrawingInfo.Utilize();
            }

            if (technology.ConstructionInfo == null)
            {
                technology.ConstructionInfo = new ConstructionObjInfo();
            }

            // The construction period starts at the normalized current time; BuyInstantly selects
            // the instant variant.
            user.ConstructionData.SetConstructionPeriod(technology, user.Normalization.Time, input.BuyInstantly, 0);
            technology.ConstructionInfo.Constructable.OnConstructionStarted.Enqueue();
            user.Resources.Substract(_price);
            user.Researchers.Update();

            user.Buying.Update(true, true);
            user.Technologies.OnChanged.Enqueue(technology);
        }

        protected override void Edit(UserEditGuard user, BuyCmd.Input input, BuyCmd.Output output)
        {
            base.Edit(user, input, output);

            SceneObject technology = input.SceneObject;
            technology.Id = output.Id;
            technology.ConstructionInfo.ConstructionStartTime = output.Time;
            technology.ConstructionInfo.ConstructionFinishTime = output.FinishTime;

            // Example: a local price of 100 and a server price of 80 adds the 20 back, so the user
            // ends up charged the server's price.
            if (_price.NotEquals(output.Price))
            {
                user.Resources.Add(_price.Substract(output.Price));
            }

            user.Researchers.Update();

            // No reminder is scheduled when the server gives no finish time.
            if (output.FinishTime != null)
            {
                AppModel.LocalNotifications.ScheduleResearch(input.SceneObject.TypeId, (DateTime) output.FinishTime);
            }
        }

        protected override bool Undo(UserEditGuard user, BuyCmd.Input input)
        {
            base.Undo(user, input);

            SceneObject technology = input.SceneObject;
            int levelToBuy = technology.Level + 1;
            if (levelToBuy == 1)
            {
                user.Technologies.Remove(technology);
            }

            // Clearing both times and firing OnConstructionFinished undoes the started
            // construction. The drawing is then marked unused again and the full local price
            // returned.
            technology.ConstructionInfo.ConstructionStartTime = null;
            technology.ConstructionInfo.ConstructionFinishTime = null;
            technology.ConstructionInfo.Constructable.OnConstructionFinished.Enqueue();
            if (_drawing != null)
            {
                _drawing.DrawingInfo.UndoUtilize();
            }
            user.Resources.Add(_price);
            user.Researchers.Update();

            user.Buying.Update(true, true);
            user.Technologies.OnChanged.Enqueue(technology);

            // Returns false instead of the base result.
            return false;
        }

        static SceneObject GetDrawing(UserReadGuard user, SceneObject technology)
        {
            if (technology.Level != 0)
            {
                return null;
            }

            SceneObjectType drawingType = user.Shop.GetRequiredDrawingType(technology.Type);
            if (drawingType == null)
            {
                return null;
            }

            SceneObject drawing = user.Drawings.GetDrawing(drawingType.Id);
            if (drawing == null)
            {
                throw new ClientLogicException(ErrorCode.Drawing_NotFound, "Could not find required drawing");
            }

            if (!drawing.DrawingInfo.IsCollected)
            {
                throw new ClientLogicException(ErrorCode.Drawing_NotCollected, "Drawing is not collected");
            }

            return drawing;
        }
    }
}
