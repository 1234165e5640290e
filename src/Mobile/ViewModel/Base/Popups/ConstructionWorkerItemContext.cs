/*
 * View model for one construction worker entry: Set copies a State's name and price into the
 * bindable Name and Price properties, replacing any earlier values.
 */
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    public class ConstructionWorkerItemContext : SimpleContext, ISettableContext<ConstructionWorkerItemContext.State>
    {
        public readonly StringProperty Name = new StringProperty();
        public readonly IntProperty Price = new IntProperty();

        public void Set(State value)
        {
            Name.Set(value.Name);
            Price.Set(value.Price);
        }

        public class State
        {
            public string Name;
            public int Price;
        }
    }
}
