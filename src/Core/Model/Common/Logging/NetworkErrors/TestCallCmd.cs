/*
 * Sends a single GET request to a test URL and turns the outcome into a LogTestResult. The
 * constructor sets a timeout of 5000, a tagged request and no-cache headers. The If* methods
 * register handlers on the notifier and return this so they can be chained. The HTTP hooks build
 * Result before firing the matching notifier event, so ok and error handlers can already read it.
 */
using Assets.Core.Model.Common.Logging.Records;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Network.GameServer.Utils;
using Assets.Core.Model.Network.HttpServer;
using System;

namespace Assets.Core.Model.Common.Logging.NetworkErrors
{
	public class TestCallCmd : HttpCmd<HttpRequest, HttpResponse>, ICmd
	{
		private readonly CmdNotifier<TestCallCmd> _notifier;
		public LogTestResult Result { get; private set; }

		public string Tag {
			get { return Request.Tag; }
		}

		// ------------------------- CONSTRUCTOR -------------------------
		
		public TestCallCmd(string url) {
			_notifier = new CmdNotifier<TestCallCmd>(this);
			
			Timeout = 5000;
			Request = new HttpRequest(url, "GET", "TestCall");
			// Asks caches and proxies not to answer from stored copies, so the probe reflects the
			// live path to the URL.
			Request.HttpHeaders.Add("Cache-Control", "no-cache, no-store, must-revalidate");
		}

		// ------------------------- END CONSTRUCTOR -------------------------
		
		// ============================================================================
		//  BEGIN COPYPASTE
		// ============================================================================

		public TestCallCmd IfStarting(Action<TestCallCmd> handler) {
			_notifier.SetOnStarting(handler);
			return this;
		}

		public TestCallCmd IfOk(Action<TestCallCmd> handler) {
			_notifier.SetOnOk(handler);
			return this;
		}

		public TestCallCmd IfError(Action<TestCallCmd> handler) {
			_notifier.SetOnError(handler);
			return this;
		}

		public TestCallCmd IfFinished(Action<TestCallCmd> handler) {
			_notifier.SetOnFinished(handler);
			return this;
		}

		protected override bool OnHttpStarting() {
			_notifier.OnStarting();
			_notifier.OnRequestStart();
			return false;
		}

		protected override void OnHttpOk(bool fromCommandCache = false) {
			// Built before _notifier.OnOk so handlers such as LogNetworkErrorCmd's can add Result
			// straight away.
			Result = new LogTestResult(Request.Url, GetResponseLength());
			_notifier.OnOk();
		}

		protected override void OnHttpError(Exception e) {
			// The same URL and length, with the exception attached and IsAvailable left false.
			Result = new LogTestResult(Request.Url, GetResponseLength(), e);
			_notifier.OnError();
		}

		protected override void OnHttpFinished() {
			_notifier.OnFinished();
		}

		// ============================================================================
		//  END COPYPASTE
		// ============================================================================
		
		// --------------------------- GETTERS ---------------------------

		private long GetResponseLength() {
			// Returns -1 when there is no response or no body, which keeps it apart from an empty
			// body (length 0).
			if (Response != null && Response.HttpData != null)
				return Response.HttpData.Length;
			return -1;
		}
	}
}
