/*
 * A Text component that can cut assigned text to a maximum length and route its text through a
 * UUITextEffect modifier. It also draws a trailing ellipsis glyph when the generated mesh holds
 * fewer character quads than the string has characters. Assigning text truncates it, hands it to
 * the modifier's Parse and marks the graphic dirty; the text getter then returns the modifier's
 * version while the modifier is active. OnPopulateMesh generates glyph quads itself, trims some of
 * them when the ellipsis is needed, and appends an ellipsis quad built from the font's glyph for
 * that character.
 */
using Assets.Core.Dependencies.Utility;
using Assets.Core.Views.UnityUI.Extensions.UI.Effects;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Extensions.UI.TextExtentions
{
    [AddComponentMenu("UI/UUIText", 10)]
    [DisallowMultipleComponent]
    public class UUIText : Text
    {
        /// <summary>
        /// Every glyph is emitted as a quad of four vertices; vertex counts and character indices
        /// convert by this factor.
        /// </summary>
        private const int VrtPerChr = 4;
        private const float LineShift = 0.93f;

        private const string Dots = "…";
        private const float DotsAccuracy = 1.25f;

        [SerializeField]
        private int _maxChars;
        [SerializeField]
        private bool _ellipsis;

        private IUITextModifier _textModifier;

        private readonly UIVertex[] _tempVerts = new UIVertex[4];

        public int MaxChars
        {
            get { return _maxChars; }
            set
            {
                // A new limit applies the next time text is assigned; the current m_Text is not
                // cut here.
                if(_maxChars == value) return;

                _maxChars = value;

                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        public bool Ellipsis
        {
            get { return _ellipsis; }
            set
            {
                if (_ellipsis == value) return;

                _ellipsis = value;

                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        public override string text
        {
            get
            {
                // The modifier's output is shown only while the modifier reports active; otherwise
                // the raw stored text is used.
                return _textModifier == null || !_textModifier.IsActive() ? m_Text : _textModifier.Text;
            }
            set
            {
                if(string.IsNullOrEmpty(value))
                {
                    // Clearing text that is already empty does nothing; otherwise the modifier is
                    // cleaned rather than parsed.
                    if (string.IsNullOrEmpty(m_Text)) return;

                    m_Text = string.Empty;

                    if (_textModifier != null)
                        _textModifier.CleanText();

                    SetVerticesDirty();
                }
                else
                {
                    if(m_Text == value)return;

                    // With a positive limit the text keeps at most _maxChars characters: a limit
                    // of 5 turns "Hello world" into "Hello", while a shorter string is kept whole.
                    if(_maxChars > 0)
                    {
                        var textLength = value.Length;
                        m_Text = value.Substring(0, _maxChars > textLength ? textLength : _maxChars);
                    }
                    else
                    {
                        m_Text = value;
                    }

                    if(_textModifier != null)
                        _textModifier.Parse(m_Text);
                    
                    SetVerticesDirty();
                    SetLayoutDirty();
                }
            }
        }

        public void UpdateEffects(bool force = true)
        {
            // Reuses a cached modifier, or else looks up a UUITextEffect on this GameObject and
            // adds one only when force is true; Awake passes false, so nothing is added at
            // startup.
            if(_textModifier == null)
            {
                _textModifier = GetComponent<UUITextEffect>();

                if(_textModifier == null)
                {
                    if (force) _textModifier = gameObject.AddComponent<UUITextEffect>();                    
                }
            }

            if(_textModifier != null)
                _textModifier.Parse(m_Text);

            SetVerticesDirty();
            SetLayoutDirty();
        }

        public void RemoveEffectComponent()
        {
            // Drops only the reference; any UUITextEffect component stays on the GameObject, and
            // the getter falls back to m_Text.
            _textModifier = null;

            SetVerticesDirty();
            SetLayoutDirty();
        }

        protected override void Awake()
        {
            base.Awake();

            UpdateEffects(false);
        }

        protected override void OnPopulateMesh(VertexHelper toFill)
        {
            if (font == null)
                return;
            
            // We don't care if we the font Texture changes while we are doing our Update.
            // The end result of cachedTextGenerator will be valid for this instance.
            // Otherwise we'd need a new text generator for each change in its texture.
            m_DisableFontTextureRebuiltCallback = true;

            cachedTextGenerator.Populate(text, GetGenerationSettings(rectTransform.rect.size));

            Rect rect = rectTransform.rect;
            Vector2 pivot = GetTextAnchorPivot(alignment);
            Vector2 refPoint = Vector2.zero;
            // The reference corner follows alignment: right-pivoted text uses xMax, otherwise
            // xMin; bottom-pivoted text uses yMin, otherwise yMax. Its pixel-snap offset is then
            // added to every vertex.
            refPoint.x = pivot.x.IsEquals(1f) ? rect.xMax : rect.xMin;
            refPoint.y = pivot.y.IsZero() ? rect.yMin : rect.yMax;

            Vector2 snappedPt = PixelAdjustPoint(refPoint) - refPoint;


            var verts = cachedTextGenerator.verts;

            float unitsPerPixel = 1f / pixelsPerUnit;

            // The last four vertices, one quad, are left out of the drawn mesh.
            int vertCount = verts.Count - VrtPerChr;

            // An ellipsis is needed when fewer quads remain than the string has characters: 20
            // characters need 80 vertices, so 60 remaining vertices trigger it.
            bool needsEllipsis = Ellipsis && text.Length * VrtPerChr > vertCount;

            if (needsEllipsis)
            {
                // Removes enough trailing glyph quads to make room for the ellipsis.
                vertCount -= GetLastIndex(vertCount);
            }

            toFill.Clear();

            if(snappedPt != Vector2.zero)
            {
                for (int i = 0; i < vertCount; i++)
                {
                    // i & 3 is the corner within the current quad; the quad is pushed once its
                    // fourth corner is filled.
                    int idx = i & 3;

                    _tempVerts[idx] = verts[i];
                    _tempVerts[idx].position *= unitsPerPixel;

                    _tempVerts[idx].position.x += snappedPt.x;
                    _tempVerts[idx].position.y += snappedPt.y;

                    if(idx == 3)
                        toFill.AddUIVertexQuad(_tempVerts);
                }
            }
            else
            {
                for (int i = 0; i < vertCount; i++)
                {
                    int idx = i & 3;

                    _tempVerts[idx] = verts[i];
                    _tempVerts[idx].position *= unitsPerPixel;

                    if (idx == 3)
                        toFill.AddUIVertexQuad(_tempVerts);
                }
            }

            // The ellipsis is drawn only when more than one quad is left after trimming.
            if(needsEllipsis && vertCount > VrtPerChr)
            {
                AttachEllipsis(toFill, unitsPerPixel, vertCount);
            }

            // Reset here; the early return for a missing font happens before the flag is set, so
            // that path leaves it untouched.
            m_DisableFontTextureRebuiltCallback = false;
        }

        private void AttachEllipsis(VertexHelper toFill, float unitsPerPixel, int index)
        {
            var chInfo = GetEllipsisCharInfo();

            // Anchored at the cursor of the first removed character (vertex index divided by
            // four), scaled to units and lowered by fontSize times LineShift before the glyph's
            // bounds are added.
            var pos = (Vector3)cachedTextGenerator.characters[index / VrtPerChr].cursorPos*unitsPerPixel;
            pos.y -= this.fontSize*LineShift;

            _tempVerts[0].position = pos + new Vector3(chInfo.minX, chInfo.maxY, 0f);
            _tempVerts[1].position = pos + new Vector3(chInfo.maxX, chInfo.maxY, 0f);
            _tempVerts[2].position = pos + new Vector3(chInfo.maxX, chInfo.minY, 0f);
            _tempVerts[3].position = pos + new Vector3(chInfo.minX, chInfo.minY, 0f);

            _tempVerts[0].uv0 = chInfo.uvTopLeft;
            _tempVerts[1].uv0 = chInfo.uvTopRight;
            _tempVerts[2].uv0 = chInfo.uvBottomRight;
            _tempVerts[3].uv0 = chInfo.uvBottomLeft;

            toFill.AddUIVertexQuad(_tempVerts);
        }

        private int GetLastIndex(int index)
        {
            var chInfo = GetEllipsisCharInfo();

            index /= VrtPerChr;

            int curIdx = index;

            float pen = 0f;
            var chWidth = chInfo.advance;

            // Walks back from the cut point, summing character widths until 1.25 times that sum
            // reaches the ellipsis advance or only index 1 remains; with an advance of 12 and
            // widths of 5 it stops after two characters (12.5 ≥ 12) and returns 8 vertices.
            while (DotsAccuracy*pen < chWidth && index - 1 > 0)
            {
                pen += cachedTextGenerator.characters[--index].charWidth;
            }

            return (curIdx - index)*VrtPerChr;
        }

        CharacterInfo GetEllipsisCharInfo()
        {
            CharacterInfo chInfo;

            // If the ellipsis glyph is not yet in the font texture at this size, it is requested
            // and then read again.
            if (font.GetCharacterInfo(Dots[0], out chInfo, fontSize))
                return chInfo;

            font.RequestCharactersInTexture(Dots, fontSize);
            font.GetCharacterInfo(Dots[0], out chInfo, fontSize);
            return chInfo;
        }
    }
}
