/*
 * Looks up a Sprite by ContentType and sprite name.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.UI
{
    public interface ISpriteProvider
    {
        Sprite GetSpriteByName(ContentType contentType, string spriteName);
    }
}
