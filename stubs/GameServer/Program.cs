// Stand-in of the game's servers, not the game's server: one plain HTTP listener on 127.0.0.1 that
// plays both the auth server (any path but /segment.ashx) and the game server segment
// (/segment.ashx), answering the client's requests in the shapes its code reads so that the
// program's own code can run. Usage: GameServer <port>
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace GameServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length != 1 || !int.TryParse(args[0], out port) || port < 1 || port > 65535)
            {
                Console.Error.WriteLine("Usage: GameServer <port>");
                return 2;
            }

            var state = State.Load(AppContext.BaseDirectory, "127.0.0.1:" + port);
            Start(state, port);
            Console.WriteLine("Game server stand-in on http://127.0.0.1:{0}/ (auth: any other path, game: /segment.ashx), user {1}", port, state.SocialId);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        /// <summary>
        /// Serves the state's user on 127.0.0.1:port in the background until the listener is closed.
        /// </summary>
        public static HttpListener Start(State state, int port)
        {
            var auth = new AuthHandler(state);
            var game = new GameHandler(state);

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (Exception) when (!listener.IsListening)
                    {
                        return;
                    }
                    Task.Run(() => Serve(context, auth, game));
                }
            });
            return listener;
        }

        private static void Serve(HttpListenerContext context, AuthHandler auth, GameHandler game)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();

                var method = request.Headers["server-method"] ?? string.Empty;
                var isGame = request.Url.AbsolutePath == "/segment.ashx";
                Log(isGame ? "game" : "auth", method);

                string reply;
                if (request.HttpMethod != "POST")
                    reply = Reply.Fault("Only POST is served");
                else if (isGame)
                    reply = game.Handle(method, request.Headers, body);
                else
                    reply = auth.Handle(method, body);

                var bytes = Encoding.UTF8.GetBytes(reply);
                response.ContentType = "text/plain; charset=utf-8";
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            catch (Exception e)
            {
                Log("error", e.ToString());
                response.StatusCode = 500;
            }
            finally
            {
                response.Close();
            }
        }

        public static void Log(string kind, string text)
        {
            Console.WriteLine("{0:HH:mm:ss.fff} {1} {2}", DateTime.Now, kind, text);
        }
    }
}
