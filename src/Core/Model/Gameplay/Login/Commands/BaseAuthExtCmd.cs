/*
 * Wraps an auth-server call behind the WrapperCmd interface and adds a retry loop driven by auth
 * actions. Execute sends the request, and the response DTO goes to
 * AppModel.Auth.ProcessResponseDto, which may return a chain of actions. When that chain ends with
 * results, the request is rebuilt with those results attached and sent again; otherwise the
 * command finishes. FinishCommand maps the final response onto the OnOk or OnError hook and the
 * notifier.
 */
using System.Collections.Generic;

using Assets.Core.Model.Network.AuthServer;
using Assets.Core.Model.Network.AuthServer.Dto;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Network.GameServer.Dto;

namespace Assets.Core.Model.Gameplay.Login.Commands
{
    public abstract class BaseAuthExtCmd<TIn, TOut> : WrapperCmd<TOut> where TIn : class where TOut : class
    {
        /// <summary>
        /// Concrete subclass that exists so the generic AuthExtCmd can be given a method name and
        /// input through Init.
        /// </summary>
        private class RealCmd : AuthExtCmd<TIn, TOut>
        {
            public RealCmd(string methodName, TIn input)
            {
                Init(methodName, input);
            }
        }

        private readonly string _commandName;
        private readonly bool _allowErrorPopup;

        /// <summary>
        /// Replaced on each attempt, so Request and Response reflect only the latest attempt.
        /// </summary>
        private AuthExtCmd<TIn, TOut> _cmd;
        private TIn _input;

        protected BaseAuthExtCmd(string commandName, bool allowErrorPopup) : base(commandName)
        {
            _commandName = commandName;
            _allowErrorPopup = allowErrorPopup;
        }

        public AuthExtRequest<TIn> Request
        {
            get { return _cmd != null ? _cmd.Request : null; }
        }

        public AuthExtResponse<TOut> Response
        {
            get { return _cmd != null ? _cmd.Response : null; }
        }

        /// <summary>
        /// Subclass constructors call this before Execute; otherwise every attempt sends a null
        /// input.
        /// </summary>
        protected void Init(TIn input)
        {
            _input = input;
        }

        public override void Execute()
        {
            Notifier.OnStarting();
            Notifier.OnRequestStart();
            Start(null);
        }

        /// <summary>
        /// Results are null on the first attempt. Each retry builds a fresh RealCmd so that
        /// InitRequestDto fills a new request with the chain's results. A transport error finishes
        /// the command with no chain.
        /// </summary>
        private void Start(List<DeviceAuthActionResult> results)
        {
            _cmd = new RealCmd(_commandName, _input);

            AppModel.Auth.InitRequestDto(_cmd.Request.Dto, results);
            if (!_allowErrorPopup)
                _cmd.DisableErrorPopup();

            _cmd.SwitchNotifierToSyncMode()
                .IfOk(cmd =>
                {
                    var authCmd = (AuthExtCmd<TIn, TOut>) cmd;
                    if (ProcessResponse(authCmd.Response.Dto))
                        FinishCommand(null);
                })
                .IfError(cmd =>
                {
                    FinishCommand(null);
                })
                .Execute();
        }

        /// <summary>
        /// Returning true means there is no chain and the caller finishes at once. Returning false
        /// hands completion to the chain's callbacks.
        /// </summary>
        protected virtual bool ProcessResponse(AuthResponseDto dto)
        {
            var chain = AppModel.Auth.ProcessResponseDto(dto);
            if (chain == null)
            {
                return true;
            }

            chain
                .SetOnOk(ChainFinished)
                .SetOnBreak(ChainFinished)
                .Next();

            return false;
        }

        /// <summary>
        /// Both normal completion and a break arrive here. Non-empty results trigger another
        /// request even when the chain broke.
        /// </summary>
        private void ChainFinished(AuthActionsChain chain)
        {
            if (chain.Results.Count > 0)
            {
                Start(chain.Results);
            }
            else
            {
                FinishCommand(chain);
            }
        }

        /// <summary>
        /// Precedence runs as follows: a broken chain becomes fault code 0, then a transport fault,
        /// then a Fail inside the response DTO converted into a FaultDto, and only otherwise OnOk.
        /// OnFinished fires in every branch.
        /// </summary>
        private void FinishCommand(AuthActionsChain chain)
        {
            ResultDto = _cmd.Response.Value;
            FaultDto = _cmd.Response.FaultDto;

            if (chain != null && chain.IsBreak)
            {
                FaultDto = new FaultDto {Code = 0};
                Notifier.OnError();
            }
            else if (FaultDto == null)
            {
                if (_cmd.Response.Dto.Fail == null)
                {
                    OnOk(_cmd.Request.Value, _cmd.Response.Value);

                    Notifier.OnOk();
                }
                else
                {
                    FaultDto = new FaultDto
                                          {
                                              Code = _cmd.Response.Dto.Fail.Code,
                                              Message = _cmd.Response.Dto.Fail.Message
                                          };
                    OnError(FaultDto);

                    Notifier.OnError();
                }
            }
            else
            {
                OnError(FaultDto);
                Notifier.OnError();
            }

            Notifier.OnFinished();
        }

        protected virtual void OnOk(TIn input, TOut output)
        {
        }

        protected virtual void OnError(FaultDto faultDto)
        {
        }
    }
}
