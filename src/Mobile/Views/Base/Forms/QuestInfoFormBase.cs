/*
 * Quest info form that shows one of several prefab modules, chosen by the current quest's type. On
 * open it reads the user, takes the quest state from the context and computes the type index. When
 * that type differs from the last loaded one, or the loader's instance is gone, it resets the
 * sub-context, swaps the loader template and loads it. It then refreshes the context from a second
 * user read.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.Base.Common.Managing;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Forms
{
    using ViewModel = Assets.Core.ViewModel;

    public class QuestInfoFormBase<T> : Form<T>
        where T : QuestInfoContext, new()
    {
        public ModuleLoader Loader;
        /// <summary>
        /// Indexed by quest type value, with five slots by default; the slot for every type in use
        /// must be assigned.
        /// </summary>
        public GameObject[] QuestInfoPrefabs = new GameObject[5];

        /// <summary>
        /// Starts at -1, so the first open with any non-negative type loads a module.
        /// </summary>
        private int _currentQuestTypeId = -1;

        public override ViewModel.FormType Type
        {
            get { return ViewModel.FormType.QuestInfoForm; }
        }

        protected override void OnOpened()
        {
            int currentQuestType;

            using (var user = AppModel.ReadUser())
            {
                var state = Context.CurrentState.QuestState.Get(user);

                // With no quest state, nothing is loaded or refreshed.
                if (state == null) return;

                currentQuestType = (int) QuestsUtils.GetQuestType(state.Completions, user.Quests[state.QuestId]);
            }

            if (currentQuestType != _currentQuestTypeId || Loader != null && Loader.Instance == null)
            {
                _currentQuestTypeId = currentQuestType;

                if (QuestInfoPrefabs.Length <= currentQuestType)
                    throw new System.InvalidOperationException("QuestInfoForm: Quest info types were not set!");

                var prefabToLoad = QuestInfoPrefabs[currentQuestType];

                if (prefabToLoad == null)
                    throw new System.InvalidOperationException("QuestInfoForm: One of QuestType prefabs is null");

                if (Loader == null)
                    throw new System.InvalidOperationException(
                        "QuestInfoForm: WidgetModuleLoader component was not found");

                Context.CurrentContext.ClearBindingDependencies();
                Context.CurrentContext.SetValue(null);

                Loader.ModuleTemplate = prefabToLoad;
                Loader.LoadOnDemand(true);
            }

            using (var user = AppModel.ReadUser())
            {
                Context.RefreshContext(user);
            }
        }
    }
}
