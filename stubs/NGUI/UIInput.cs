// Stand-in for NGUI's UIInput: a text field keeping its text; setting a new text runs onChange.
// Nothing is typed here, so onSubmit runs only if something submits.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
    public List<EventDelegate> onChange = new List<EventDelegate>();
    public List<EventDelegate> onSubmit = new List<EventDelegate>();

    private string _value = string.Empty;

    public string value
    {
        get => _value;
        set
        {
            value = value ?? string.Empty;
            if (_value == value)
            {
                return;
            }
            _value = value;
            EventDelegate.Execute(onChange);
        }
    }
}
