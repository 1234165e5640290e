/*
 * Empty component whose only effect is requiring a UIInput on its GameObject.
 */
using UnityEngine;

[RequireComponent(typeof (UIInput))]
public class UIInputOnGUI : MonoBehaviour
{
}
