/*
 * Defines the shared base for a singleton sound mixer manager. Subclasses supply the mixer
 * controller, the sound and music switches and initialisation. The base reads the form navigation
 * state from the app view model, so subclasses can react to which forms are open.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Common;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Navigation;

namespace Assets.Core.Views.Base.Sound
{
    public abstract class BaseSoundMixerManager : SingletonBehavior<BaseSoundMixerManager>
    {
        public abstract SoundMixerController SoundMixerController { get; }

        public abstract bool SoundEnabled { get; }
        public abstract bool MusicEnabled { get; }

        public abstract void Init();

        public IEnumerable<IFormState> CurrentChain
        {
            get
            {
                return AppViewModel.Forms.CurrentChain;
            }
        }

        public IFormState CurrentForm
        {
            get
            {
                return AppViewModel.Forms.CurrentForm;
            }
        }

        public bool IsFormOpened
        {
            get
            {
                return CurrentForm != null;
            }
        }

        /// <summary>
        /// Returns false when there is no chain or no open form; otherwise true if any form state
        /// in the current chain has the given type.
        /// </summary>
        public bool CheckIfFormInChain(FormType type)
        {
            if (CurrentChain == null || !IsFormOpened)
            {
                return false;
            }

           return AppViewModel.Forms.CurrentChain.Any(state => state.Type == type);
        }
    }
}
