/*
 * Auth-server command base that turns the HTTP lifecycle hooks of HttpCmd into typed callbacks and
 * notifier events. Callers chain IfStarting, IfOk, IfError and IfFinished handlers and options
 * before the command runs. The response parses a successful reply. A fault body or a transport
 * error goes to OnError, which logs it and, unless disabled, enqueues a global error event;
 * OnFinished runs at the end. Exceptions from the OnError and OnFinished overrides are logged, so
 * the notifier callbacks still fire.
 */
using System;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Network.GameServer.Dto;
using Assets.Core.Model.Network.GameServer.Utils;
using Assets.Core.Model.Network.HttpServer;

namespace Assets.Core.Model.Network.AuthServer
{
	public abstract class BaseAuthCmd<TRequest, TResponse> : HttpCmd<TRequest, TResponse>, IAuthCmd
		where TRequest : AuthRequest
		where TResponse : AuthResponse, new()
	{
		private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		
		protected readonly CmdNotifier<IAuthCmd> Notifier;

		private bool _errorPopupEnabled = true;

		
		protected BaseAuthCmd ()
		{
			// Created with this instance, so handlers receive the command as IAuthCmd.
			Notifier = new CmdNotifier<IAuthCmd>(this);
		}

		#region Interface Methods

		AuthRequest IAuthCmd.Request
		{
			get { return Request; }
		}

		AuthResponse IAuthCmd.Response
		{
			get { return Response; }
		}

		string ICmd.Tag
		{
			get { return Request.Tag; }
		}

		#endregion

		public BaseAuthCmd<TRequest, TResponse> SwitchNotifierToSyncMode ()
		{
			Notifier.SwitchToSyncMode();
			return this;
		}

		public BaseAuthCmd<TRequest, TResponse> DisableErrorPopup ()
		{
			_errorPopupEnabled = false;
			return this;
		}

		
		public BaseAuthCmd<TRequest, TResponse> IfStarting (Action handler)
		{
			// The parameterless overloads wrap the handler so that it ignores the command
			// argument.
			return IfStarting(cmd => handler());
		}
		
		public BaseAuthCmd<TRequest, TResponse> IfStarting (Action<IAuthCmd> handler)
		{
			Notifier.SetOnStarting(handler);
			return this;
		}
		
		
		public BaseAuthCmd<TRequest, TResponse> IfOk (Action handler)
		{
			return IfOk(cmd => handler());
		}
		
		public BaseAuthCmd<TRequest, TResponse> IfOk (Action<IAuthCmd> handler)
		{
			Notifier.SetOnOk(handler);
			return this;
		}

		
		public BaseAuthCmd<TRequest, TResponse> IfError (Action handler)
		{
			return IfError(cmd => handler());
		}
		
		public BaseAuthCmd<TRequest, TResponse> IfError (Action<IAuthCmd> handler)
		{
			Notifier.SetOnError(handler);
			return this;
		}
		
		
		public BaseAuthCmd<TRequest, TResponse> IfFinished (Action handler)
		{
			return IfFinished(cmd => handler());
		}
		
		public BaseAuthCmd<TRequest, TResponse> IfFinished (Action<IAuthCmd> handler)
		{
			Notifier.SetOnFinished(handler);
			return this;
		}

		protected virtual bool OnStarting ()
		{
			return false;
		}
		
		protected virtual void OnError (FaultDto faultDto)
		{
			// Logs Response.FaultDto, which OnError_noexcept also passes in as faultDto.
			Log.WarnFormat("{0}: ERROR FaultDto - {1}", Request.Tag, Response.FaultDto.ToString());
			if (_errorPopupEnabled)
			{
				HandleError(faultDto);
			}
		}
		
		private void HandleError (FaultDto faultDto)
		{
			var errorEvent = new GlobalEventAuthCmdError
			{
				Tag = Request.Tag,
				FaultDto = faultDto,
				Message = AppModel.Errors.GetMessage(faultDto, ErrorSource.Auth)
			};

			StaticEvent.DispatchEnqueue(errorEvent);
		}

		protected virtual void OnFinished ()
		{

		}

		protected abstract void OnOk ();

		protected sealed override bool OnHttpStarting ()
		{
			// The notifier hooks fire before the subclass OnStarting override runs.
			Notifier.OnStarting();
			Notifier.OnRequestStart();
			return OnStarting();
		}
		
		protected sealed override void OnHttpOk (bool fromCommandCache = false)
		{
			// A reply from the command cache skips JSON parsing and goes straight to OnOk with the
			// Response already held.
			if (!fromCommandCache)
			{
				// A body marked as a fault takes the error path, and both OnOk and the OK
				// notification are skipped.
				if (!Response.InitJsonOnOk())
				{
					OnError_noexcept();
					return;
				}
			}
			
			OnOk();
			Notifier.OnOk();
		}
		
		protected sealed override void OnHttpError (Exception e)
		{
			// Builds the FaultDto from the exception before OnError reads Response.FaultDto.
			Response.InitJsonOnError(e);
			OnError_noexcept();
		}
		
		protected sealed override void OnHttpFinished ()
		{
			OnFinished_noexcept();
		}
		
		private void OnError_noexcept ()
		{
			try
			{
				OnError(Response.FaultDto);
			}
			catch (Exception e)
			{
				// Request may be null here, hence the null-conditional lookup of the tag.
				Log.Error(string.Format("{0}: OnError() exception", Request?.Tag), e);
			}
			
			Notifier.OnError();
		}
		
		private void OnFinished_noexcept ()
		{
			try
			{
				OnFinished();
			}
			catch (Exception e)
			{
				Log.Error(string.Format("{0}: OnFinished() exception", Request?.Tag), e);
			}
			
			Notifier.OnFinished();
		}
	}
}
