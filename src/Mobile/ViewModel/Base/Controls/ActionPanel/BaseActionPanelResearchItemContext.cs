/*
 * Base for action panel rows that show research workers. It fixes the worker type to researchers,
 * takes the regular worker count from the researchers, refreshes on technology or researcher
 * changes, and adds a localized level line for the current item. Subclasses supply a project map,
 * which is turned into a researcher index mapper on first use and then cached. An image click
 * opens the research center when the worker is ready and the technology's info when it is busy.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.ScientificCenter;
using Assets.Mobile.ViewModel.Base.Forms.TechInfo;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Controls.ActionPanel
{
    public abstract class BaseActionPanelResearchItemContext : BaseActionPanelWorkerItemContext
    {
        protected override ConstructionWorkerHelper.WorkerTypes WorkerType
        {
            get { return ConstructionWorkerHelper.WorkerTypes.ResearchWorker; }
        }

        public readonly StringProperty LevelName = new StringProperty();

        protected BaseActionPanelResearchItemContext()
        {
        }

        protected abstract IEnumerable<int> GetProjectMap();

        protected override void Subscribe(UserReadGuard user)
        {
            base.Subscribe(user);
            Subscriber.Enable(user.Technologies.OnChanged);
            Subscriber.Enable(user.Researchers.OnChanged);
        }

        protected override int GetRegularWorkersCount(UserReadGuard user)
        {
            return user.Researchers.GetRegular();
        }

        protected override void UpdateWorkerInfo(UserReadGuard user, WorkerInfo worker)
        {
            base.UpdateWorkerInfo(user, worker);
            // ItemRef can resolve to null, and then LevelName keeps its previous text.
            SceneObject pobject = ItemRef.Get(user);
            if (pobject != null)
            {
                LevelName.SetLocalizedValue("forms-techInfo-level", pobject.Level, pobject.MaxLevel);
            }
        }

        protected override Core.Model.Gameplay.Shop.Commands.BuyBoostCmd GetBoostCmd(UserRef<SceneObject> sceneObjectRef)
        {
            return new Core.Model.Gameplay.Shop.Commands.BuyTechnologyBoostCmd(sceneObjectRef);
        }

        protected override List<int> GetAdditionalWorkersIds(UserReadGuard user)
        {
            return StaticData.Current.BlackMarketData.AdditionalReserchWorkersIds;
        }

        private BaseWorkerIndexMapper _mapper;

        protected sealed override BaseWorkerIndexMapper GetWorkerMapper(UserReadGuard user)
        {
            // The mapper is built once, from the first user and project map, and reused; later
            // calls ignore their user argument. Sealing keeps subclasses from replacing this
            // cache.
            return _mapper ?? (_mapper = new ReserchersWorkerIndexMapper(user, GetProjectMap()));
        }

        private static void ToResearchCenter()
        {
            AppViewModel.Forms.Open(FormType.ScientificCenterForm,
                new ScientificCenterContext.State {TabToOpen = ScientificCenterContext.Tab.TechTree1});
        }

        private void OnTechClick()
        {
            AppViewModel.Forms.Open(FormType.TechInfoForm, new TechInfoContext.State(ItemRef));
        }

        public override void OnImageClick()
        {
            // Any state other than Ready or Busy leaves the click without effect.
            switch (CurrentState)
            {
                case States.Ready:
                    ToResearchCenter();
                    break;
                case States.Busy:
                    OnTechClick();
                    break;
            }
        }
    }
}
