/*
 * Creates a child copy of Template for one list item and prepares it in the AddChildWithInit
 * callback. Nested NguiListItemTemplate components are redirected, drag cameras that lack a camera
 * get DraggableCamera, and a new ItemDataContext receives the item's context and index. Returns
 * null when no Template is set.
 */
using Assets.Core.ViewModel.Common.Contextes.Core;
using System;
using Assets.Core.Views.Base.Common.Bindings.Collections;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Views.Base.Common.Managing;
using Assets.Core.Dependencies.Logging;


using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Bindings.Collections
{
    [AddComponentMenu("NGUI/NData/List Item Template")]
    public class NguiListItemTemplate : MonoBehaviour
    {
        public GameObject Template;

        public UIDraggableCamera DraggableCamera;

        public GameObject Instantiate(Context itemContext, int index)
        {
            if (Template == null) return null;
            var go = gameObject.AddChildWithInit(Template, instance =>
            {
                var templates = instance.GetComponentsInChildren<NguiListItemTemplate>();
                for (var i = 0; i < templates.Length; ++i)
                {
                    // Instantiating remaps the copy's internal references to the copy itself, so a
                    // nested template that referred to the source root now points at the clone.
                    // Here it is pointed back at the original Template.
                    if (templates[i].Template == instance)
                    {
                        templates[i].Template = Template;
                    }
                }

                if (DraggableCamera != null)
                {
                    var cams = instance.GetComponentsInChildren<UIDragCamera>();
                    foreach (var cam in cams)
                    {
                        if(cam.draggableCamera == null)
                            cam.draggableCamera = DraggableCamera;
                    }
                    
                }
                 
                var instanceDataContext = instance.AddComponent<ItemDataContext>();

                // The context is assigned while the instance sits under this object, and the
                // parent is cleared again before Index is set.
                instance.transform.parent = this.transform;
                instanceDataContext.SetContext(itemContext);
                instance.transform.parent = null;
                instanceDataContext.Index = index;
            });
            return go;
        }
    }
}
