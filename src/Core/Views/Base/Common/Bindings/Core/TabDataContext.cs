/*
 * Data context that, on Awake, looks up a tabs context at Path inside another DataContext's
 * context and takes the tab at TabIndex as its own context. A missing source, or a lookup that
 * doesn't yield a TabsContext, is logged and leaves the context unset.
 */
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;

namespace Assets.Core.Views.Base.Common.Bindings.Core
{
    public class TabDataContext : VariableDataContext
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public DataContext DataContext;
        public BindingPath Path;
        public int TabIndex;

        public override bool HoldsContext { get { return false; } }

        protected void Awake()
        {
            if (DataContext == null)
            {
                Log.Error("Context for TabDataContext is not set");
                return;
            }

            var context = ContextHelper.FindInnerContext(DataContext.Context, Path) as TabsContext;
            if (context == null)
            {
                Log.Error("Context not found");
                return;
            }

            SetContext(context[TabIndex]);
        }
    }
}
