/*
 * Component holding per-side insets that Group reads from a child to shrink and offset that
 * child's slot before placing it.
 */
namespace Assets.Core.Views.UnityUI.Common.Layouts
{
    using UnityEngine;
    using UnityEngine.EventSystems;
    
    public class Padding : UIBehaviour
    {
        public RectOffset Data;
    }
}
