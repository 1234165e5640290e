/*
 * Bundles lost resources with a message and building name; IsEmpty is true when Res is null or
 * MathHelper.IsZero holds for Res.GetAny().
 */
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Views.Base.Common.Misc;

namespace Assets.Mobile.ViewModel.Base.Helpers
{
    public class LostResourcesParams
    {
        public Resources Res;
        public string Message;
        public string BuildingName;

        public bool IsEmpty
        {
            get { return Res == null || MathHelper.IsZero(Res.GetAny()); }
        }
    }
}
