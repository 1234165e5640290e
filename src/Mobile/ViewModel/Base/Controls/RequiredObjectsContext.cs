/*
 * Builds the list of required-object rows for a saleable type by wrapping each requirement in a
 * State that RelatedObjItemContext renders; RequiredObjExistance reports whether any rows exist.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Controls
{
    public class RequiredObjectsContext : SimpleContext
    {
        public readonly ContextList<RelatedObjItemContext> RequiredObjList = new ContextList<RelatedObjItemContext>();

        public bool RequiredObjExistance { get { return RequiredObjList.Count != 0; } }

        public void SetRequiredObject(UserReadGuard user, SaleableTypeInfo saleableInfo)
        {
            // A null info leaves the current list untouched rather than clearing it.
            if (saleableInfo == null)
            {
                return;
            }

            RequiredObjList.Set(user, GetRequiredObjList(saleableInfo.RequiredObjects));
        }

        public void ClearRequiredObjects()
        {
            RequiredObjList.Clear();
        }

        #region Helpers

        /// <summary>
        /// Yields lazily; RequiredLevel stays null, so each row is rendered from its
        /// RequiredObject.
        /// </summary>
        public static IEnumerable<RelatedObjItemContext.State> GetRequiredObjList(
            IEnumerable<RequiredObject> requiredObjects, bool showSeparator = false)
        {
            foreach (var requiredObject in requiredObjects)
            {
                yield return new RelatedObjItemContext.State
                    {
                        RequiredObject = requiredObject,
                        ShowSeparator = showSeparator
                    };
            }
        }

        #endregion
    }
}
