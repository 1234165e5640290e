// Stand-in of the Unity engine: interactive UI controls. There is no pointer or keyboard here: they
// hold their values and raise their events when scripts change them.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI;

public struct SpriteState
{
    public Sprite highlightedSprite { get; set; }
    public Sprite pressedSprite { get; set; }
    public Sprite disabledSprite { get; set; }
}

public class Selectable : UIBehaviour
{
    public enum Transition { None = 0, ColorTint = 1, SpriteSwap = 2, Animation = 3 }

    protected enum SelectionState { Normal = 0, Highlighted = 1, Pressed = 2, Disabled = 3 }

    private bool _interactable = true;

    public Transition transition { get; set; } = Transition.ColorTint;
    public SpriteState spriteState { get; set; }

    /// <summary>Switching it shows the control as normal or disabled.</summary>
    public bool interactable
    {
        get => _interactable;
        set
        {
            if (_interactable == value) return;
            _interactable = value;
            DoStateTransition(value ? SelectionState.Normal : SelectionState.Disabled, true);
        }
    }

    /// <summary>
    /// Does nothing here, so changing interactable or transition has no visible effect; Unity's
    /// Selectable applies the colour tint, sprite swap or animation trigger that transition
    /// selects.
    /// </summary>
    protected virtual void DoStateTransition(SelectionState state, bool instant) { }

    public virtual void OnSelect(BaseEventData eventData) { }
}

public class Button : Selectable
{
    [Serializable]
    public class ButtonClickedEvent : UnityEvent { }

    public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
}

public class Slider : Selectable
{
    public enum Direction { LeftToRight = 0, RightToLeft = 1, BottomToTop = 2, TopToBottom = 3 }

    [Serializable]
    public class SliderEvent : UnityEvent<float> { }

    [SerializeField] private float m_Value;

    public Direction direction { get; set; }
    public float minValue { get; set; }
    public float maxValue { get; set; } = 1;
    public bool wholeNumbers { get; set; }
    public SliderEvent onValueChanged { get; set; } = new SliderEvent();

    public virtual float value { get => m_Value; set => Set(value, true); }

    public float normalizedValue
    {
        get => Mathf.Approximately(minValue, maxValue) ? 0 : Mathf.Clamp01((value - minValue) / (maxValue - minValue));
        set => this.value = Mathf.Lerp(minValue, maxValue, value);
    }

    /// <summary>Clamps (and rounds, for whole numbers) the value, and tells the listeners when it changed.</summary>
    protected virtual void Set(float input, bool sendCallback)
    {
        var v = Mathf.Clamp(input, minValue, maxValue);
        if (wholeNumbers) v = Mathf.RoundToInt(v);
        if (m_Value == v) return;
        m_Value = v;
        if (sendCallback) onValueChanged.Invoke(v);
    }
}

public class Scrollbar : Selectable
{
    [Serializable]
    public class ScrollEvent : UnityEvent<float> { }

    private float _value;

    public float size { get; set; } = 0.2f;
    public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();

    public float value
    {
        get => _value;
        set
        {
            var v = Mathf.Clamp01(value);
            if (_value == v) return;
            _value = v;
            onValueChanged.Invoke(v);
        }
    }
}

public class InputField : Selectable
{
    [Serializable]
    public class OnChangeEvent : UnityEvent<string> { }

    [Serializable]
    public class SubmitEvent : UnityEvent<string> { }

    public delegate char OnValidateInput(string text, int charIndex, char addedChar);

    private string _text = "";

    public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
    public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
    public OnValidateInput onValidateInput { get; set; }
    /// <summary>
    /// Always false here; in Unity it is true while the field is being edited.
    /// </summary>
    public bool isFocused => false;

    public string text
    {
        get => _text;
        set
        {
            var v = value ?? "";
            if (_text == v) return;
            _text = v;
            onValueChanged.Invoke(v);
        }
    }
}

public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    [Serializable]
    public class ScrollRectEvent : UnityEvent<Vector2> { }

    public RectTransform content { get; set; }
    public RectTransform viewport { get; set; }
    public bool horizontal { get; set; } = true;
    public bool vertical { get; set; } = true;
    public Vector2 velocity { get; set; }
    public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

    /// <summary>
    /// 1 when the content's top is at the viewport's top, 0 when its bottom is at the viewport's
    /// bottom (content anchored at the top, moving up as it scrolls).
    /// </summary>
    public float verticalNormalizedPosition
    {
        get
        {
            var hidden = HiddenHeight;
            return hidden <= 0 ? 0 : Mathf.Clamp01(1 - content.anchoredPosition.y / hidden);
        }
        set
        {
            if (content == null) return;
            var p = content.anchoredPosition;
            p.y = (1 - value) * HiddenHeight;
            content.anchoredPosition = p;
            onValueChanged.Invoke(new Vector2(0, value));
        }
    }

    private float HiddenHeight => content == null ? 0 : content.rect.height - (viewport ?? (RectTransform)transform).rect.height;

    public void StopMovement() => velocity = Vector2.zero;

    public virtual void OnBeginDrag(PointerEventData eventData) { }

    /// <summary>Moves the content with the pointer along the directions that scroll.</summary>
    public virtual void OnDrag(PointerEventData eventData)
    {
        if (content == null) return;
        // Adds the pointer's delta straight to the content, with no elastic or clamped limits;
        // Unity's ScrollRect moves the content from where the drag began and reports both
        // normalized positions, while this stub sends x as 0.
        content.anchoredPosition += new Vector2(horizontal ? eventData.delta.x : 0, vertical ? eventData.delta.y : 0);
        onValueChanged.Invoke(new Vector2(0, verticalNormalizedPosition));
    }

    public virtual void OnEndDrag(PointerEventData eventData) { }
}
