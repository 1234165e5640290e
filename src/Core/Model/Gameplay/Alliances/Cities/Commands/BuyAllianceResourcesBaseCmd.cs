/*
 * Shared base for commands that buy alliance city currency with the user's resources. Each
 * subclass works out the charge in its Validate and stores it in Price, using ValidateAllianceCity
 * for the common alliance checks. PreEdit, Edit and Undo here then charge, correct and refund that
 * stored Price, so Price must be set before PreEdit runs.
 */
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Alliances.Cities.Commands
{
    public abstract class BuyAllianceResourcesBaseCmd<TIn> : UserEditCmd<TIn, Resources>
    {
        /// <summary>
        /// The charge computed by the subclass during validation, reused by PreEdit, Edit and Undo.
        /// </summary>
        protected Resources Price;

        protected BuyAllianceResourcesBaseCmd()
        {
        }

        private void ValidateCityPermissions(UserReadGuard user)
        {
            if (!user.Alliance.City.HasCityPermissions())
                throw new ClientLogicException(ErrorCode.AllianceCity_OperationIsNotPermitted,
                    "Operation not permitted");
        }

        private void ValidateAllianceNovice(UserReadGuard user)
        {
            if (user.Alliance.UserIsTrial)
                throw new ClientLogicException(ErrorCode.AllianceCity_AllianceMemberIsOnTrialPeriod,
                    "Alliance member is on trial period");
        }

        /// <summary>
        /// Membership is checked before City is read. The permission and trial checks run only when
        /// validatePermissions is true, which subclasses pass from their upgrade flag.
        /// </summary>
        protected void ValidateAllianceCity(UserReadGuard user, bool validatePermissions)
        {
            if (!user.Alliance.HasAlliance)
                throw new ClientLogicException(ErrorCode.Alliance_UserIsNotAllianceMember, "Not in alliance");

            if (!user.Alliance.City.HasAllianceCity)
                throw new ClientLogicException(ErrorCode.AllianceCity_AllianceHasNoCity,
                    "No alliance city discovered");

            if (user.Alliance.DeletionInProgress)
                throw new ClientLogicException(ErrorCode.Alliance_Deleted, "Alliance city is deleting");

            if (validatePermissions)
            {
                ValidateCityPermissions(user);
                ValidateAllianceNovice(user);
            }
        }

        protected override void PreEdit(UserEditGuard user, TIn input)
        {
            user.Resources.Substract(Price);
        }

        protected override void Edit(UserEditGuard user, TIn input, Resources output)
        {
            // Same reconciliation as for resource packs: a Price of 50 and a server output of 40
            // add 10 back.
            if (output.NotEquals(Price))
            {
                user.Resources.Add(Price.Substract(output));
            }
        }

        protected override bool Undo(UserEditGuard user, TIn input)
        {
            // Refunds the whole stored Price that PreEdit subtracted.
            user.Resources.Add(Price);
            return false;
        }
    }
}
