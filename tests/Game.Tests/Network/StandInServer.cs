/*
 * Answers HTTP requests on the loopback address and a port picked at construction, using a game
 * server's auth and game handlers, so tests can run the client against real sockets. The
 * constructor loads the State for that address, builds both handlers on it, starts the listener
 * and runs Serve on a pool thread. Serve accepts one request at a time and hands it to Answer,
 * which records it, routes it by path, applies Rewrite and writes the reply. Tests read Requests
 * from their own thread, so the list is only touched under its lock. Dispose closes the listener,
 * which ends Serve.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Assets.Core.Model;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay.Login.Commands;

namespace Game.Tests.Network
{
    /// <summary>
    /// The game server stand-in (stubs/GameServer: its State and handlers) answering in this
    /// process on 127.0.0.1 and a free port, as its Program serves them. Each request is kept;
    /// Rewrite, when set, changes the reply as it goes on the wire (method, reply -> reply).
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        public readonly global::GameServer.State State;
        public readonly string Address;
        private readonly List<Request> _requests = new List<Request>();
        /// <summary>
        /// Read on the serving thread for each reply, with the method and the handler's reply; null
        /// sends the reply unchanged.
        /// </summary>
        public Func<string, string, string> Rewrite;

        /// <summary>
        /// The requests kept so far, in order (a copy: the server's thread goes on adding).
        /// </summary>
        public List<Request> Requests
        {
            // Copying under the lock lets a caller enumerate the result while Serve keeps adding.
            get { lock (_requests) return _requests.ToList(); }
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly global::GameServer.AuthHandler _auth;
        private readonly global::GameServer.GameHandler _game;

        public class Request
        {
            public string Method;
            public NameValueCollection Headers;
            public string Body;
        }

        public StandInServer()
        {
            // Address is set first because State.Load and the listener prefix both take it.
            Address = "127.0.0.1:" + FreePort();
            State = global::GameServer.State.Load(AppContext.BaseDirectory, Address);
            _auth = new global::GameServer.AuthHandler(State);
            _game = new global::GameServer.GameHandler(State);
            _listener.Prefixes.Add("http://" + Address + "/");
            _listener.Start();
            Task.Run(Serve);
        }

        public static int FreePort()
        {
            // Port 0 lets the OS pick an unused loopback port; the probe is stopped so the
            // listener can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// The device authenticated with this stand-in's auth server, and the game server settings
        /// that follow from it, as the login's first step leaves them.
        /// </summary>
        public void AuthenticateDevice()
        {
            var settings = AppModel.Settings;
            settings.Device = new DeviceData { DeviceType = DeviceOSId.Android };
            settings.AuthServer = new AuthServerSettings("http://" + Address + "/auth.ashx");
            settings.GameServer = new GameServerSettings("1", "en");
            settings.SocialUser = new CommonSocialData { FriendIds = new List<string>() };
            AuthenticateCmd cmd = null;
            MainLoop.RunUntil(done =>
            {
                AppModel.Auth.Initialize();
                cmd = new AuthenticateCmd(null);
                cmd.IfFinished(() => done.Set()).Execute();
            });
            // cmd is assigned inside the callback and read only after RunUntil returns, once the
            // finished handler has set done.
            settings.GameServer.Update(cmd.ResultDto);
            settings.SocialUser.Data = cmd.ResultDto.Success.SocialData;
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    // Closing the listener makes the pending GetContextAsync throw, and returning
                    // here ends the loop.
                    return;
                }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            var headers = context.Request.Headers;
            // A request without the server-method header is still recorded and routed, with an
            // empty method.
            var method = headers["server-method"] ?? string.Empty;
            lock (_requests)
                _requests.Add(new Request { Method = method, Headers = headers, Body = body });

            // Only /segment.ashx reaches the game handler, which also gets the headers; any other
            // path, /auth.ashx included, goes to auth.
            var reply = context.Request.Url.AbsolutePath == "/segment.ashx"
                ? _game.Handle(method, headers, body)
                : _auth.Handle(method, body);
            if (Rewrite != null)
                reply = Rewrite(method, reply);

            var bytes = Encoding.UTF8.GetBytes(reply);
            context.Response.ContentType = "text/plain; charset=utf-8";
            // The length comes from the UTF-8 bytes, not the string: "é" is one char but two
            // bytes.
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
