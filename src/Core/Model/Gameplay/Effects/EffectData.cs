using Json;

namespace Assets.Core.Model.Gameplay.Effects
{
    /// <summary>
    /// Identity for merging is the triple of TypeId, OwnerUserId and TargetUserId. Any of the three
    /// states may be null.
    /// </summary>
    public class EffectItem : IUpdatable<EffectItem>
    {
        [JsonAttribute("o")] public long OwnerUserId;
        [JsonAttribute("z")] public long TargetUserId;

        /// <summary>
        /// Identifier of particular effect from static effect declaration file, e.g.: MoneyMiningBoost, DragonInfantryTrainingBoost
        /// </summary>
        [JsonAttribute("t")] public EffectTypeId TypeId;

        /// <summary>
        /// Parameters associated with a currently applied instance of effect
        /// </summary>
        [JsonAttribute("a")] public EffectItemState ActiveState;

        /// <summary>
        /// Parameters associated with the next possible application of the effect, could be null
        /// </summary>
        [JsonAttribute("n")] public EffectItemState NextState;

        /// <summary>
        /// Parameters of the last applied effect which has already finished its work in the past and now is no longer active.
        /// </summary>
        [JsonAttribute("f")] public EffectItemState FinishedState;

        /// <summary>
        /// What the effect comes from, such as a black market item or a temporary sector skin.
        /// </summary>
        [JsonAttribute("s")] public EffectSource? Source;

        public EffectItem()
        {
        }

        /// <summary>
        /// Copies references, so the state objects end up shared with the other item.
        /// </summary>
        public void Update(UserEditGuard user, EffectItem other)
        {
            OwnerUserId = other.OwnerUserId;
            TargetUserId = other.TargetUserId;
            TypeId = other.TypeId;
            ActiveState = other.ActiveState;
            NextState = other.NextState;
            FinishedState = other.FinishedState;
            Source = other.Source;
        }
        
        /// <summary>
        /// Each field is folded in with multiply-by-397 then xor, and a null state counts as 0. For
        /// example, TypeId 3 and owner hash 5 give 3*397 ^ 5 = 1191 ^ 5 = 1186.
        /// </summary>
        public int CalcHash()
        {
            var hashCode = (int)TypeId;
            hashCode = hashCode * 397 ^ OwnerUserId.GetHashCode();
            hashCode = hashCode * 397 ^ TargetUserId.GetHashCode();
            hashCode = hashCode * 397 ^ (ActiveState == null ? 0 : ActiveState.GetHashCode());
            hashCode = hashCode * 397 ^ (NextState == null ? 0 : NextState.GetHashCode());
            hashCode = hashCode * 397 ^ (FinishedState == null ? 0 : FinishedState.GetHashCode());
            hashCode = hashCode * 397 ^ Source.GetHashCode();
            return hashCode;
        }
    }

    /// <summary>
    /// A compact form carrying a single expiry time and power rather than the three states.
    /// </summary>
    public class LightEffectItem
    {
        [JsonAttribute("t")] public EffectTypeId TypeId;
        [JsonAttribute("o")] public long OwnerUserId;
        [JsonAttribute("d")] public System.DateTime Until;
        [JsonAttribute("v")] public double? Power;
        [JsonAttribute("s")] public EffectSource? Source;

        public LightEffectItem()
        {
        }
    }

    public class EffectItemState
    {
        /// <summary>
        /// Which action triggered setting up this state, e.g.: "activate" from "EffectManager.ActivateEffectItem"
        /// </summary>
        [JsonAttribute("s")] public StateEffectOrderId StateOrderId;

        /// <summary>
        /// We limited number of Apply/Remove actions on the server to be performed once for this state
        /// </summary>
        [JsonAttribute("i")] public long Id;

        /// <summary>
        /// If the state is active, then it defines a lifetime of it
        /// If the state is inactive, then it defines a cooldown state before next activation could be performed
        /// </summary>
        [JsonAttribute("d")] public System.DateTime Until;

        /// <summary>
        /// Optional property associated with some effects. For example, run acceleration bonus
        /// </summary>
        [JsonAttribute("v")] public double? Power;
        
        /// <summary>
        /// Needed to provide effect type with new BlackMarketItemTypeId during UpdateEffects phase. This is because BMI effect has effectTypeId. 
        /// </summary>
        [JsonAttribute("c")]
        public Shop.BlackMarket.Data.BlackMarketItemId BlackMarketItemTypeId;

        [JsonAttribute("l")]
        public System.TimeSpan LifeTime;

        public EffectItemState()
        {
        }
    }
}
