/*
 * Adds per-character shadows and outlines to a UUIText, driven by inline tags such as
 * <s=#RRGGBB#x#y>…</s> or <o=#RRGGBBAA#x#y>…</o>. Parse strips the tags, stores the plain text in
 * Text and records one Style per remaining character in _styles. Shadow and outline tags go on two
 * separate stacks, so they nest independently. ModifyMesh then walks the glyph triangle stream six
 * vertices at a time, pairs each glyph with its Style by order, and AddGlyph duplicates the glyph
 * into offset, recolored copies drawn beneath the original. Parse must therefore have run on the
 * same text before the mesh is built.
 */
namespace Assets.Core.Views.UnityUI.Extensions.UI.Effects
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;
    using TextExtentions;
    using UnityEngine;
    using UnityEngine.UI;

    [AddComponentMenu("UI/Effects/UITextEffect", 14)]
    [RequireComponent(typeof(UUIText))]
    [DisallowMultipleComponent]
    public class UUITextEffect : BaseMeshEffect, IUITextModifier
    {
        #region Fields
        /// <summary>
        /// Bit flags, so one Style can carry Outline and Shadow together, as Peek combines them;
        /// Cancel marks the &lt;c&gt; tag and None marks an unknown tag letter.
        /// </summary>
        [Flags]
        private enum Effects
        {
            None    = 0,
            Outline = 1 << 1,
            Shadow  = 1 << 2,
            Cancel  = 1 << 3, 
        }

        /// <summary>
        /// Effect settings for one character; the outline fields and shade fields are filled
        /// independently from the two stacks.
        /// </summary>
        private struct Style
        {
            public Effects Effect;

            public Color32 ShadeColor;
            public Vector3 ShadeDistance;

            public Color32 OutlineColor;
            public Vector3 OutlineDistance;

            /// <summary>
            /// Effect None with zeroed colors and distances; Peek uses it for an empty stack.
            /// </summary>
            public static readonly Style Empty = new Style();
        }

        private const char Less   = '<';
        private const char Great  = '>';
        private const char o      = 'o';
        private const char s      = 's';
        private const char c      = 'c';
        private const char equals = '=';
        private const char minus  = '-';
        private const char sharp  = '#';
        private const char slash  = '/';
        private const char backslash  = '\\';

        /// <summary>
        /// One glyph in the triangle stream is two triangles, six vertices.
        /// </summary>
        private const byte vrtxPerChar  = 6;
        /// <summary>
        /// Hex digit counts for the two color forms; with the four leading characters '&lt;',
        /// letter, '=', '#', a tag runs 4 + 6 = 10 or 4 + 8 = 12 characters up to its second '#'.
        /// </summary>
        private const byte rgbaColorSize = 8;
        private const byte rgbColorSize = 6;
        private const byte rgbaCodeSize = 12;
        private const byte rgbCodeSize = 10;
        /// <summary>
        /// closeLength is the offset of '&gt;' in a closing tag such as &lt;/s&gt;, cancelLength is
        /// its offset in &lt;c&gt;, and keySize is the offset where the hex digits begin.
        /// </summary>
        private const byte closeLength = 3;
        private const byte cancelLength = 2;
        private const byte keySize = 4;
        /// <summary>
        /// minCodeSize is how many characters must follow '&lt;' before an opening tag is even
        /// tried; maxCodeSize caps how far past '&lt;' the scan looks for '&gt;'.
        /// </summary>
        private const byte minCodeSize = 14;
        private const byte maxCodeSize = 21;

        /// <summary>
        /// Bounds that ValidateDistance applies to distances set through the properties; for
        /// example, (700, -10) becomes (600, -10).
        /// </summary>
        private static readonly Vector2 Min = new Vector2(-600, -600);
        private static readonly Vector2 Max = new Vector2(600, 600);

        /// <summary>
        /// Static scratch buffers and stacks shared by every instance, so their contents only mean
        /// something during a single Parse or ModifyMesh call.
        /// </summary>
        private static readonly StringBuilder           Sb = new StringBuilder();
        private static readonly List<UIVertex>          Output = new List<UIVertex>();
        private static readonly Stack<Style>            OutlineStack = new Stack<Style>();
        private static readonly Stack<Style>            ShadowStack = new Stack<Style>();
        /// <summary>
        /// One Style per character of Text, in the same order; ApplyShadow reads entry k for the
        /// k-th glyph.
        /// </summary>
        private readonly        List<Style>             _styles = new List<Style>();
        
        /// <summary>
        /// When set, Parse pushes the component's own shadow or outline as the base style, which
        /// applies outside any tag and inside &lt;c&gt;.
        /// </summary>
        [SerializeField]
        private bool _isShadow;
        [SerializeField]
        private bool _isOutline;

        private UUIText _target; 

        [SerializeField]
        private Color32 _shadowColor = new Color32(0, 0, 0, 255);
        [SerializeField] 
        private Color32 _outlineColor = new Color32(0, 0, 0, 255);

        [SerializeField] 
        private Vector2 _shadowDistance = new Vector2(1f, -1f);
        [SerializeField] 
        private Vector2 _outlineDistance = new Vector2(1f, -1f);
        /// <summary>
        /// When set, effect alpha is scaled by the alpha of the glyph vertex it copies.
        /// </summary>
        [SerializeField] 
        private bool _useGraphicAlpha = true;
        #endregion

        #region Public properties
        /// <summary>
        /// The last string given to Parse, with recognised tags removed; an escaped '&lt;' keeps
        /// its backslash.
        /// </summary>
        public string Text { get; private set; }

        public Color32 ShadowColor
        {
            get { return _shadowColor; }
            set
            {
                // An equal value returns early, so no needless mesh rebuild is requested.
                if (CompareColor32(_shadowColor, value))
                    return;

                _shadowColor = value;

                if (graphic != null)
                    graphic.SetVerticesDirty();
            }
        }

        public Color32 OutlineColor
        {
            get { return _outlineColor; }
            set
            {
                if (CompareColor32(_outlineColor, value))
                    return;

                _outlineColor = value;

                if (graphic != null)
                    graphic.SetVerticesDirty();
            }
        }

        public Vector2 OutlineDistance
        {
            get { return _outlineDistance; }
            set
            {
                if (_outlineDistance == value)
                    return;

                // The stored value is clamped to ±600 on each axis, while the early-return check
                // compares against the unclamped input.
                _outlineDistance = ValidateDistance(value);

                if (graphic != null)
                    graphic.SetVerticesDirty();
            }
        }

        public Vector2 ShadowDistance
        {
            get { return _shadowDistance; }
            set
            {
                if (_shadowDistance == value)
                    return;

                _shadowDistance = ValidateDistance(value);

                if (graphic != null)
                    graphic.SetVerticesDirty();
            }
        }

        public bool UseGraphicAlpha
        {
            get { return _useGraphicAlpha; }
            set
            {
                if (_useGraphicAlpha == value)
                    return;

                _useGraphicAlpha = value;

                if (graphic != null)
                    graphic.SetVerticesDirty();
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Empties Text and requests a rebuild; _styles still holds the last parse.
        /// </summary>
        public void CleanText()
        {
            Text = string.Empty;

            if (graphic != null)
                graphic.SetVerticesDirty();
        }

        /// <summary>
        /// Rebuilds the mesh from the glyph stream after ApplyShadow has appended the effect
        /// copies; the stream is a list of separate triangles, six vertices per glyph.
        /// </summary>
        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive() && vh == null)
                return;

            vh.GetUIVertexStream(Output);
            // Output.Count is read before ApplyShadow appends anything, so the walk covers only
            // the original glyphs.
            ApplyShadow(Output, 0, Output.Count);

            vh.Clear();
            vh.AddUIVertexTriangleStream(Output);
        }

        /// <summary>
        /// Splits value into plain text and per-character styles. Each '&lt;' not preceded by a
        /// backslash is tried as an opening tag, a closing tag or a cancel tag, and anything that
        /// does not match exactly stays as text. A matched tag is skipped, so its style takes
        /// effect from the next character.
        /// </summary>
        public void Parse(string value)
        {
            // Empty input leaves _styles as it was.
            if (string.IsNullOrEmpty(value))
            {
                Text = string.Empty;
                return;
            }

            Sb.Length = 0;
            var length = value.Length;
            _styles.Clear();
            OutlineStack.Clear();
            ShadowStack.Clear();
            
            // Base styles from the inspector sit at the bottom of the stacks, so tags override
            // them and closing tags fall back to them.
            if (_isOutline)
                Push(Effects.Outline, OutlineColor, OutlineDistance);
            
            if (_isShadow)
                Push(Effects.Shadow, ShadowColor, ShadowDistance);
            
            var style = Peek();
            // last keeps the base style; characters inside <c> take it, which drops the tag styles
            // but keeps the inspector ones.
            var last = style;
            var isCancel = false;
            // Number of tags still open; closing tags and <c> are only recognised while it is
            // positive.
            var opened = 0;
            for (var i = 0; i < length; i++)
            {
                var chr = value[i];
                if (chr == Less)
                {
                    if (i <= 0 || value[i - 1] != backslash)
                    {
                        // Opening-tag shape: effect letter at i+1, '=' at i+2, '#' at i+3, with
                        // more than minCodeSize characters from '<' to the end of the string.
                        if (i + minCodeSize < length && value[i + 2] == equals && value[i + 3] == sharp)
                        {
                            var effect = DefineEffect(value[i + 1]);

                            var codeLength = 0; 
                            // A second '#' after six hex digits (offset 10) means an RGB color;
                            // after eight digits (offset 12) it means RGBA.
                            if (value[i + minCodeSize - 4] == sharp)
                                codeLength = rgbColorSize;
                            else if (value[i + minCodeSize - 2] == sharp)
                                codeLength = rgbaColorSize;
                            
                            if ((effect == Effects.Shadow || effect == Effects.Outline) &&
                                codeLength > 0)
                            {
                                var x        = 0;
                                var y        = 0;
                                var end      = 0;
                                var hasDelim = false;
                                // sx is the index of the second '#'. Digits after it build x, a
                                // further '#' switches to y, and '>' ends the tag. For example,
                                // <s=#FF0000#2#-3> starting at 0 gives x = 2, y = -3 and end = 15.
                                var sx       = i + codeLength + keySize;
                                var inverseX = value[sx + 1] == minus;
                                var inverseY = false;
                                // If no '>' appears within maxCodeSize characters of '<', end
                                // stays 0 and the '<' is kept as text.
                                for (var j = sx + 1; j < i + maxCodeSize && j < length; j++)
                                {
                                    var exp = value[j];
                                    if (exp == Great)
                                    {
                                        end = j;
                                        break;
                                    }

                                    if (exp == sharp)
                                    {
                                        hasDelim = true;
                                        // A '-' seen before this '#' has also set inverseY, so it
                                        // is cleared here; the sign of x comes from inverseX
                                        // instead.
                                        inverseY = false;
                                    }
                                    else if (exp == minus)
                                        inverseY = true;
                                    else if (!hasDelim)
                                        x = ConcatInt(x, (int)Char.GetNumericValue(exp));
                                    else
                                        y = ConcatInt(y, (int) Char.GetNumericValue(exp));
                                }
                                
                                x = !inverseX ? x : x * -1;
                                y = !inverseY ? y : y * -1;

                                // The digits are parsed as hex with invariant culture: FF0000
                                // gives 0xFF0000, which FromRGB turns into (255, 0, 0, 255).
                                var key = value.Substring(i + keySize, codeLength);
                                int code;
                                if (end > 0 && int.TryParse(key, NumberStyles.AllowLeadingWhite | 
                                    NumberStyles.AllowTrailingWhite | 
                                    NumberStyles.AllowHexSpecifier, NumberFormatInfo.InvariantInfo, out code))
                                {
                                    var color = codeLength == rgbColorSize ?
                                        FromRGB(code) :
                                        FromRGBA(code);
                                    var distance = new Vector2(x, y);

                                    Push(effect, color, distance);
                                    style = Peek();

                                    // Jump to the '>' so the loop's increment moves past it.
                                    i = end;
                                    opened++;
                                    continue;
                                }
                            }
                        }
                        else
                        {
                            // Closing tag: '/' at i+1, a letter at i+2 and '>' at i+3. Any letter
                            // is accepted and lowers opened; </c> pops nothing and ends the cancel
                            // section.
                            if (opened > 0 && i + closeLength < length && value[i + closeLength] == Great
                                && value[i + 1] == slash)
                            {
                                var effect = DefineEffect(value[i + 2]);
                                Pop(effect);
                                style = Peek();
                                i += closeLength;
                                opened--;

                                if (effect == Effects.Cancel)
                                    isCancel = false;
                                
                                continue;
                            }

                            // "<c>" raises opened, as an opening tag does, so "</c>" is read later.
                            if (opened > 0 && i + cancelLength < length && value[i + cancelLength] == Great
                                && value[i + 1] == c)
                            {
                                i += cancelLength;
                                isCancel = true;
                                opened++;
                                continue;
                            }
                        }
                    }
                }

                // Every kept character, including a literal '<' or backslash, gets exactly one
                // Style, which keeps _styles aligned with Text.
                _styles.Add(isCancel ? last : style);
                Sb.Append(chr);
            }

            Text = Sb.ToString();
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Appends an unchanged copy of each of the six vertices at index to the end of verts, then
        /// moves the originals by offset and gives them color. The moved glyph keeps its earlier
        /// place in the list and so draws beneath the copy. That copy, at verts.Count - 6, is what
        /// the next call offsets in turn.
        /// </summary>
        private static void AddGlyph(List<UIVertex> verts, int index, Color32 color, Vector3 offset)
        {
            var elem = verts[index];
            var next = elem;

            elem.position += offset;
            elem.color = color;
            verts[index] = elem;
            verts.Add(next);

            elem = verts[++index];
            next = elem;
            elem.position += offset;
            
            elem.color = color;
            verts[index] = elem;
            verts.Add(next);

            elem = verts[++index];
            next = elem;
            elem.position += offset;
            
            elem.color = color;
            verts[index] = elem;
            verts.Add(next);

            elem = verts[++index];
            next = elem;
            elem.position += offset;
            elem.color = color;
            verts[index] = elem;
            verts.Add(next);

            elem = verts[++index];
            next = elem;
            elem.position += offset;
            elem.color = color;
            verts[index] = elem;
            verts.Add(next);

            elem = verts[++index];
            next = elem;
            elem.position += offset;
            
            elem.color = color;
            verts[index] = elem;
            verts.Add(next);
        }

        /// <summary>
        /// Walks glyphs from start to end in steps of six, with i counting glyphs to pick each
        /// one's Style. end is fixed before anything is appended, so added copies are never
        /// revisited. _styles needs an entry for every glyph in that range.
        /// </summary>
        private void ApplyShadow(List<UIVertex> verts, int start, int end)
        {
            if (!IsActive())
                return;

            var i = 0;
            for (var j = start; j < end; j += vrtxPerChar)
            {
                var style = _styles[i++];
                
                var isShadow = (style.Effect & Effects.Shadow) == Effects.Shadow;
                var isOutline = (style.Effect & Effects.Outline) == Effects.Outline;
                
                if (isShadow)
                {
                    var shadeColor = style.ShadeColor;
                    if (UseGraphicAlpha)
                        shadeColor.a = (byte) (shadeColor.a * verts[j].color.a / 255);

                    // The glyph at j becomes the shadow, and a clean copy is appended.
                    AddGlyph(verts, j, shadeColor, style.ShadeDistance);
                }

                if (isOutline)
                {
                    var outlineColor = style.OutlineColor;
                    if (UseGraphicAlpha)
                        outlineColor.a = (byte) (outlineColor.a * verts[j].color.a / 255);

                    var outlineDistance = style.OutlineDistance;

                    // Outline passes start from the clean copy left by the shadow step, or from
                    // the glyph itself when there is no shadow. Each of the four passes moves the
                    // newest clean copy by one of (x, y), (-x, y), (x, -y), (-x, -y) and appends
                    // another. A glyph with both effects ends as six quads, 36 vertices: shadow,
                    // four outlines, then the original on top.
                    AddGlyph(verts, isShadow ? verts.Count - vrtxPerChar : j, outlineColor, outlineDistance);
                    AddGlyph(verts, verts.Count - vrtxPerChar, outlineColor, new Vector3(-outlineDistance.x, outlineDistance.y));
                    AddGlyph(verts, verts.Count - vrtxPerChar, outlineColor, new Vector3(outlineDistance.x, -outlineDistance.y));
                    AddGlyph(verts, verts.Count - vrtxPerChar, outlineColor, new Vector3(-outlineDistance.x, -outlineDistance.y));
                }
            }
        }

        protected override void Awake()
        {
            base.Awake();
            UpdateComponent();
        }

        /// <summary>
        /// Finds the UUIText once and asks it to refresh its effects; Awake and OnEnable both call
        /// this.
        /// </summary>
        public void UpdateComponent()
        {
            if (_target == null)
                _target = GetComponent<UUIText>();

            _target.UpdateEffects(true);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateComponent();
        }

        /// <summary>
        /// Marks the text's vertices and layout dirty so it rebuilds now that the effect is off.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();
            if (_target == null)
                return;

            _target.SetVerticesDirty();
            _target.SetLayoutDirty();
        }

        /// <summary>
        /// Tells the text the effect component is gone, if the text was ever found.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (_target != null)
                _target.RemoveEffectComponent();
        }

        private static bool CompareColor32(Color32 a, Color32 b)
        {
            return a.r == b.r && a.g == b.g && a.b == b.b && a.a == b.a;
        }

        private static Vector2 ValidateDistance(Vector2 value)
        {
            value.x = Mathf.Clamp(value.x, Min.x, Max.x);
            value.y = Mathf.Clamp(value.y, Min.y, Max.y);
            return value;
        }

        /// <summary>
        /// Pops the stack that the flag names; an empty stack, Cancel or None leaves both stacks
        /// unchanged.
        /// </summary>
        private static void Pop(Effects effect)
        {
            if ((effect & Effects.Outline) == Effects.Outline &&
                OutlineStack.Count > 0)
                OutlineStack.Pop();

            if ((effect & Effects.Shadow) == Effects.Shadow &&
                ShadowStack.Count > 0)
                ShadowStack.Pop();
        }

        /// <summary>
        /// Merges both stack tops into one Style: outline fields come from the outline top, and the
        /// shade fields and Shadow flag from the shadow top. An empty stack contributes
        /// Style.Empty, so two empty stacks give Effect None.
        /// </summary>
        private static Style Peek()
        {
            var outline = OutlineStack.Count > 0 ? OutlineStack.Peek() : Style.Empty;
            var shadow = ShadowStack.Count > 0 ? ShadowStack.Peek() : Style.Empty;
            
            outline.Effect |= shadow.Effect;
            outline.ShadeColor = shadow.ShadeColor;
            outline.ShadeDistance = shadow.ShadeDistance;
            
            return outline;
        }

        /// <summary>
        /// If both flags are set, only the outline stack gets the style; None and Cancel push
        /// nothing.
        /// </summary>
        private static void Push (Effects effect, Color32 color, Vector2 distance)
        {
            if ((effect & Effects.Outline) == Effects.Outline)
            {
                var style = new Style
                {
                    Effect = effect,
                    OutlineColor = color,
                    OutlineDistance = distance
                };

                OutlineStack.Push(style);
            }
            else if ((effect & Effects.Shadow) == Effects.Shadow)
            {
                var style = new Style
                {
                    Effect = effect,
                    ShadeColor = color,
                    ShadeDistance = distance
                };

                ShadowStack.Push(style);
            }
        }

        /// <summary>
        /// Maps the tag letter to its effect; any other letter gives None, which Push and Pop
        /// ignore.
        /// </summary>
        private static Effects DefineEffect(char chr)
        {
            switch (chr)
            {
                case o:
                    return Effects.Outline;
                case s:
                    return Effects.Shadow;
                case c:
                    return Effects.Cancel;
            }

            return Effects.None;
        }

        /// <summary>
        /// Appends b's decimal digits to a: ConcatInt(12, 3) = 123 and ConcatInt(1, 45) = 145.
        /// Parse passes one digit at a time.
        /// </summary>
        private static int ConcatInt(int a, int b)
        {
            if (b < 10)
                return 10 * a + b;

            if (b < 100)
                return 100 * a + b;

            if (b < 1000)
                return 1000 * a + b;

            if (b < 10000)
                return 10000 * a + b;

            if (b < 100000)
                return 100000 * a + b;

            if (b < 1000000)
                return 1000000 * a + b;

            if (b < 10000000)
                return 10000000 * a + b;

            if (b < 100000000)
                return 100000000 * a + b;

            return 1000000000 * a + b;
        }

        /// <summary>
        /// Unpacks 0xRRGGBBAA; for example, 0x336699CC gives (51, 102, 153, 204). Eight digits
        /// above 7FFFFFFF parse to a negative int, but the masks still pick out the right bytes.
        /// </summary>
        private static Color32 FromRGBA(int rgba)
        {
            var r = rgba >> 24 & 255;
            var g = rgba >> 16 & 255;
            var b = rgba >> 8 & 255;
            var a = rgba & 255;

            return new Color32((byte) r, (byte) g, (byte) b, (byte) a);
        }
        
        /// <summary>
        /// Unpacks 0xRRGGBB with alpha 255; for example, 0x336699 gives (51, 102, 153, 255).
        /// </summary>
        private static Color32 FromRGB(int rgb)
        {
            var r = rgb >> 16 & 255;
            var g = rgb >> 8 & 255;
            var b = rgb & 255;

            return new Color32((byte) r, (byte) g, (byte) b, byte.MaxValue);
        }
        #endregion
    }
}
