// Stand-in for NGUI's UIAtlas: a named list of sprites; an atlas may hand on to a replacement.
using System.Collections.Generic;
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
    public List<UISpriteData> spriteList = new List<UISpriteData>();

    /// <summary>The atlas this one stands for; when set, sprites come from it.</summary>
    public UIAtlas replacement { get; set; }

    public List<string> spriteNamesList
    {
        get
        {
            if (replacement)
            {
                return replacement.spriteNamesList;
            }
            return spriteList.ConvertAll(s => s.name);
        }
    }

    public UISpriteData GetSprite(string spriteName)
    {
        if (replacement)
        {
            return replacement.GetSprite(spriteName);
        }
        return string.IsNullOrEmpty(spriteName) ? null : spriteList.Find(s => s.name == spriteName);
    }
}
