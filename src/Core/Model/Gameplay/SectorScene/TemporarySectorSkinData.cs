/*
 * JSON-mapped state for temporary sector skins, with a short serialization key on every field.
 * TemporarySectorSkinData keeps skin boxes keyed by a long, the currently active skin and
 * activation bookkeeping, and each TemporarySkinBox pairs one TemporarySkin with a count.
 */
using System;
using System.Collections.Generic;

using Assets.Core.Model.Common;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Effects;

using Json;

namespace Assets.Core.Model.Gameplay.SectorScene
{
    public class TemporarySectorSkinData
    {
        /// <summary>
        /// Keyed by skin template id: activation looks the requested id up here, and it is refused
        /// while CurrentActiveSkin is set.
        /// </summary>
        [JsonAttribute("s")]public Dictionary<long, TemporarySkinBox> SkinBoxes;
        [JsonAttribute("o")]public int PreviousActiveOrdinarySkinId;
        [JsonAttribute("a")]public DateTime LastActivationTime;
        [JsonAttribute("c")]public TemporarySkin CurrentActiveSkin;
    }
    
    public class TemporarySkinBox
    {
        [JsonAttribute("s")]public TemporarySkin Skin;
        [JsonAttribute("c")]public int Count;
    }

    public class TemporarySkin
    {
        [JsonAttribute("a")]public int SkinTemplateId;
        [JsonAttribute("i")]public int SkinTypeId;
        [JsonAttribute("p")]public Resources Price;
        [JsonAttribute("c")]public EffectInfo SkinEffectInfo;
        [JsonAttribute("e")]public List<EffectInfo> AdditionalEffectInfos;
    }
}
