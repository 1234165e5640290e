/*
 * Keeps the id and click callback for one magic ball and passes clicks on to the callback while
 * CanOpen is true. Params is a struct, so before Set is called its Callback is null and a click
 * does nothing.
 */
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using System;

namespace Assets.Mobile.ViewModel.Base.Forms.TreasureBox
{
    public class MagicBallContext: SimpleContext, ISettableContext<MagicBallContext.Params>
    {
        #region Fields

        private Params _params;

        public readonly BoolProperty CanOpen = new BoolProperty(true);

        #endregion Fields

        #region Methods

        public void Set(Params data)
        {
            _params = data;
        }

        public void UpdateOpenableState(bool state)
        {
            CanOpen.Set(state);
        }

        public void OnMagicBallClickHandler()
        {
            // Both checks are needed: a missing callback or a closed state suppresses the click.
            if (_params.Callback != null && CanOpen.Value)
            {
                _params.Callback(_params.BallID);
            }
        }

        #endregion Methods

        #region Structs

        public struct Params
        {
            #region Fields

            public int BallID;
            public Action<int> Callback;

            #endregion Fields
        }

        #endregion Structs
    }
}
