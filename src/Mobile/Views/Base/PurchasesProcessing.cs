using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Controls.MainScene;

namespace Assets.Mobile.Views.Base {
    using UnityEngine;
    
    
    //ReSharper disable once CheckNamespace
    public class PurchasesProcessing : BaseView<PurchasesProcessingContext> {
    }
}
