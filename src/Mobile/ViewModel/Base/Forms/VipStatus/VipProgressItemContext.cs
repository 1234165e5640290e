/*
 * Represents one row of the VIP progress strip. Set copies the incoming Params into bindable
 * properties and turns the booleans into int codes of the private ProgressItemType enum. The
 * current-level row reports activation as Activate (2) or Disactivate (3), and every other row
 * reports Achieved (1) or DidntAchieved (0).
 */
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.VipStatus
{
    public class VipProgressItemContext : SimpleContext, ISettableContext<VipProgressItemContext.Params>
    {
        public readonly StringProperty RangeValue = new StringProperty();
        public readonly IntProperty AchievedLevel = new IntProperty();
        public readonly IntProperty SerialNamber = new IntProperty();
        public readonly BoolProperty CurrentLevel = new BoolProperty();
        public readonly BoolProperty ZeroLevel = new BoolProperty();
        public readonly IntProperty Status = new IntProperty();

        public VipProgressItemContext()
        {
           
        }

        public void Set(Params data)
        {
            RangeValue.Set(data.RangeValue);
            // AchievedLevel always holds the achieved or not-achieved code, even for the
            // current-level row, whose Status holds the activation code instead.
            AchievedLevel.Set((int)GetProgressItemTypeAchieved(data.AchievedLevel));
            SerialNamber.Set(data.SerialNamber);
            // Reads the property just set, so ZeroLevel is true only for the row at index 0.
            ZeroLevel.Set(SerialNamber.Value == 0);
            CurrentLevel.Set(data.CurrentLevel);

            if (data.CurrentLevel)
            {
                Status.Set((int)GetProgressItemTypeActive(data.Active));
            }
            else
            {
                Status.Set((int)GetProgressItemTypeAchieved(data.AchievedLevel));
            }
        }

        /// <summary>
        /// The members have implicit values 0 to 3, and these ints are what the properties expose.
        /// Reordering the members changes what the view receives.
        /// </summary>
        enum ProgressItemType
        {
            DidntAchieved,
            Achieved,
            Activate,
            Disactivate
        }

        static ProgressItemType GetProgressItemTypeAchieved(bool achieved)
        {
            return achieved ? ProgressItemType.Achieved : ProgressItemType.DidntAchieved;
        }

        static ProgressItemType GetProgressItemTypeActive(bool active)
        {
            return active ? ProgressItemType.Activate : ProgressItemType.Disactivate;
        }

        public struct Params
        {
            public long RangeValue;
            public bool AchievedLevel;
            public int SerialNamber;
            public bool CurrentLevel;
            public bool Active;
        }

    }
}
