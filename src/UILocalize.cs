/*
 * Writes a localized string into the attached widget, looking it up by the key field or, when that
 * is empty, by the widget's current text. Start runs the first pass and sets mStarted, and each
 * later enable repeats it. OnLocalized fires after every pass.
 */
using Assets.Core.Model.Common.Localization;
using Assets.Mobile.Views.NGUI;
using Assets.Mobile.Views.NGUI.Extensions.UI.Text;
using System;
using UnityEngine;

[AddComponentMenu("NGUI/UI/Localize"), ExecuteInEditMode, RequireComponent(typeof(UIWidget))]
public class UILocalize : MonoBehaviour
{
    public string key;
    private bool mStarted;

    public event Action OnLocalized;

    private void OnEnable()
    {
        // Before Start has run, this does nothing, because Start performs the first pass itself.
        if (this.mStarted)
        {
            this.OnLocalize();
        }
    }

    public void OnLocalize()
    {
        // The text captured here becomes the stored key, so later passes look up that original
        // text rather than the already translated one.
        if (string.IsNullOrEmpty(this.key))
        {
            UIWidget widget = base.GetComponent<UIWidget>();
            UIText text = widget as UIText;
            if (text != null)
            {
                this.key = text.text;
            }
        }
        if (!string.IsNullOrEmpty(this.key))
        {
            this.value = Localizer.Instance.Localize(this.key);
        }
        // This fires even when no key was found and the widget was left unchanged.
        if (this.OnLocalized != null)
        {
            this.OnLocalized();
        }
    }

    private void Start()
    {
        this.mStarted = true;
        this.OnLocalize();
    }

    /// <summary>
    /// This is write-only and ignores null. A sprite takes the value as its sprite name, a text
    /// widget takes it as its text, and other widgets ignore it.
    /// </summary>
    public string value
    {
        set
        {
            if (value != null)
            {
                UIWidget widget = base.GetComponent<UIWidget>();
                UISprite sprite = widget as UISprite;
                UIText text = widget as UIText;
                if (sprite != null)
                {
                    UIButton button = NGUITools.FindInParents<UIButton>(sprite.gameObject);
                    // A parent button that tweens this sprite also gets the localized name as its
                    // normal sprite.
                    if ((button != null) && (button.tweenTarget == sprite.gameObject))
                    {
                        button.normalSprite = value;
                    }
                    sprite.spriteName = value;
                    sprite.MakePixelPerfect();
                }
                else if (text != null)
                {
                    text.text = value;
                }
            }
        }
    }
}
