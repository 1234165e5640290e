using System;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Network.GameServer.Dto;
using Assets.Core.Model.Network.GameServer.Managers;

namespace Assets.Core.Model.Network.GameServer
{
    /// <summary>
    /// User command without input. The overloads without input stand for the ones with a Void
    /// input.
    /// </summary>
    public abstract class UserEditCmd<TOut> : UserEditCmd<Void, TOut>
    {
        protected UserEditRequest<Void> Init(string method)
        {
            return Init(method, Void.Instance);
        }

        protected virtual void Validate(UserReadGuard user)
        {
        }

        protected virtual void PreEdit(UserEditGuard user)
        {
        }

        protected virtual void Edit(UserEditGuard user, TOut output)
        {
        }

        protected virtual void EditOnFullUserRefresh(UserEditGuard user, TOut output)
        {
        }

        protected virtual bool Undo(UserEditGuard user)
        {
            return false;
        }

        protected sealed override void Validate(UserReadGuard user, Void input)
        {
            Validate(user);
        }

        protected sealed override void PreEdit(UserEditGuard user, Void input)
        {
            PreEdit(user);
        }

        protected sealed override void Edit(UserEditGuard user, Void input, TOut output)
        {
            Edit(user, output);
        }

        protected sealed override void EditOnFullUserRefresh(UserEditGuard user, Void input, TOut output)
        {
            EditOnFullUserRefresh(user, output);
        }

        protected sealed override bool Undo(UserEditGuard user, Void input)
        {
            return Undo(user);
        }
    }

    /// <summary>
    /// Command that changes the user. Execute queues it (UserEditCmdQueue); in its turn Validate
    /// checks it against the local user (a ClientLogicException cancels it) and PreEdit applies
    /// it at once, then it goes to the server. The answer refreshes the user and then Edit, or
    /// EditOnFullUserRefresh when the whole user came back, applies the result; a refusal runs
    /// Undo. Undo returns true when it takes back a level-up, which it cannot undo in full: the
    /// next request then asks for the whole user.
    /// </summary>
    public abstract class UserEditCmd<TIn, TOut> : BaseGameCmd<UserEditRequest<TIn>, UserEditResponse<TOut>>, IUserEditCmdQueueable
    {
        private bool _isUiBlocker;
        private bool _preEdited;

        public bool IsUiBlocker
        {
            get { return _isUiBlocker; }
        }

        protected UserEditRequest<TIn> Init(string method, TIn data)
        {
            var request = new UserEditRequest<TIn>(method, data);
            Request = request;
            return request;
        }

        /// <summary>
        /// The UI waits until the server has answered this command.
        /// </summary>
        public UserEditCmd<TIn, TOut> BlockUi()
        {
            _isUiBlocker = true;
            return this;
        }

        public UserEditCmd<TIn, TOut> IfCancelledOrError(Action<IGameCmd> handler)
        {
            Notifier.SetOnCancelled(handler);
            Notifier.SetOnError(handler);
            return this;
        }

        public override void Execute()
        {
            UserEditCmdQueue.Enqueue(this);
        }

        #region Steps

        protected virtual void Validate(UserReadGuard user, TIn input)
        {
        }

        protected virtual void PreEdit(UserEditGuard user, TIn input)
        {
        }

        protected virtual void Edit(UserEditGuard user, TIn input, TOut output)
        {
        }

        protected virtual void EditOnFullUserRefresh(UserEditGuard user, TIn input, TOut output)
        {
        }

        protected virtual bool Undo(UserEditGuard user, TIn input)
        {
            return false;
        }

        /// <summary>
        /// Shows the error dialog for a refused command.
        /// </summary>
        protected virtual void HandleError(FaultDto faultDto)
        {
            base.OnError(faultDto);
        }

        #endregion

        #region Queue

        void IUserEditCmdQueueable.ExecuteImpl()
        {
            ExecuteImpl();
        }

        void IUserEditCmdQueueable.UndoImpl()
        {
            UndoImpl();
        }

        void IUserEditCmdQueueable.CancelImpl()
        {
            CancelImpl();
        }

        /// <summary>
        /// Runs under the user edit guard (UserEditGuard.Current).
        /// </summary>
        protected virtual void ExecuteImpl()
        {
            var user = UserEditGuard.Current;
            if (!_preEdited)
            {
                Validate(user, Request.Value);
                PreEdit(user, Request.Value);
                _preEdited = true;
            }
            base.Execute();
        }

        protected virtual void UndoImpl()
        {
            var user = UserEditGuard.Current;
            if (Request.Dto != null)
                UserRequestResponseManager.UndoRequestDto(user, Request.Dto);
            if (_preEdited && Undo(user, Request.Value))
                UserRequestResponseManager.RequestFullRefresh();
        }

        protected virtual void CancelImpl()
        {
            Notifier.OnCancelled();
        }

        #endregion

        protected sealed override void OnOk()
        {
            try
            {
                using (var user = AppModel.EditUser())
                {
                    if (UserRequestResponseManager.ProcessResponseDto(user, Response.Dto))
                        EditOnFullUserRefresh(user, Request.Value, Response.Value);
                    else
                        Edit(user, Request.Value, Response.Value);
                }
            }
            finally
            {
                UserEditCmdQueue.Finished(this);
            }
        }

        protected sealed override void OnError(FaultDto faultDto)
        {
            UserEditCmdQueue.Failed(this);
            HandleError(faultDto);
        }
    }
}
