// Stand-in for the game's server: HTTP transport, sessions and the program's start.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using GunStrider;
using IxriVo.Packet;

namespace GameServerStandIn
{
    // An error code the client reads from the "dm.ern" header.
    public class ServerError : System.Exception
    {
        public readonly int Code;

        public ServerError(int code) : base("dm.ern " + code)
        {
            Code = code;
        }
    }

    /// <summary>
    /// Answers the game's POST /path requests: the body is ciphered with the key the client sends
    /// in "x-dm-c" (Base64), the answer with the same key; an error is status 400 with "dm.ern".
    /// Accounts live in memory only. It also serves the datasheet workbook under GET /drive/.
    /// </summary>
    public partial class GameServer
    {
        public const int DefaultPort = 5679;
        // Code of the server's own failures; the client shows it as a generic failure.
        public const int ErrGeneric = -997;

        class Session
        {
            public string Id;
            public GunAccount Account;
        }

        // The "Dev" "AuthDev" code that opens the developer panel; null accepts none.
        public int? DevCode;
        // Ids of the accounts a developer code let in, until "RevokeDev"; their login answers carry the token.
        readonly HashSet<string> mDevAccounts = new HashSet<string>();
        // Receives one line per request when set.
        public TextWriter Log;

        readonly Datasheet mData;
        readonly Dictionary<string, Func<Session, byte[], object>> mHandlers = new Dictionary<string, Func<Session, byte[], object>>();
        readonly Dictionary<string, Session> mSessions = new Dictionary<string, Session>();
        readonly object mLock = new object();
        HttpListener mListener;
        Thread mThread;

        public GameServer(string dataDir = null)
        {
            mData = new Datasheet(dataDir ?? Path.Combine(AppContext.BaseDirectory, "Data"));
            RegisterHandlers();
        }

        public Datasheet Datasheet { get { return mData; } }

        public void Start(int port = DefaultPort)
        {
            mListener = new HttpListener();
            mListener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            // The game asks for its server by name; /etc/hosts points the name at this machine.
            mListener.Prefixes.Add("http://game-server.example:" + port + "/");
            mListener.Start();
            mThread = new Thread(Serve) { IsBackground = true, Name = "GameServer" };
            mThread.Start();
        }

        public void Stop()
        {
            mListener.Close();
            mThread.Join();
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = mListener.GetContext();
                }
                catch (System.Exception)
                {
                    return;     // stopped
                }
                try
                {
                    Answer(ctx);
                }
                catch (System.Exception e)
                {
                    // the client went away
                    if (Log != null)
                        Log.WriteLine("answer failed: " + e.Message);
                }
            }
        }

        void Answer(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath.Trim('/');
            byte[] body;
            using (var ms = new MemoryStream())
            {
                ctx.Request.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }

            var rsp = ctx.Response;
            // The datasheet download of the developer panel's data reload (an address the client's URL setting
            // points here).
            if (ctx.Request.HttpMethod == "GET" && path.StartsWith("drive/"))
            {
                if (Log != null)
                    Log.WriteLine(path);
                rsp.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                rsp.Close(mData.Workbook(), false);
                return;
            }
            int error = 0;
            byte[] answer = null;
            try
            {
                Func<Session, byte[], object> handler;
                if (ctx.Request.HttpMethod != "POST" || mHandlers.TryGetValue(path, out handler) == false)
                    throw new ServerError(ErrGeneric);
                byte[] key = Convert.FromBase64String(ctx.Request.Headers["x-dm-c"] ?? string.Empty);
                byte[] req = key.Decrypt(body);
                lock (mLock)
                {
                    Session session = null;
                    string sid = ctx.Request.Headers["x-dm-sid"];
                    if (path != "Login" && (sid == null || mSessions.TryGetValue(sid, out session) == false))
                        throw new ServerError(ErrGeneric);
                    answer = key.Encrypt(handler(session, req).ToBinary());
                }
            }
            catch (ServerError e)
            {
                error = e.Code;
            }
            catch (System.Exception e)
            {
                // a body that does not decode, or a request the handler can't take
                error = ErrGeneric;
                if (Log != null)
                    Log.WriteLine(path + ": " + e);
            }

            if (Log != null)
                Log.WriteLine(error == 0 ? path : path + " -> dm.ern " + error);
            if (error != 0)
            {
                rsp.StatusCode = 400;
                rsp.Headers["dm.ern"] = error.ToString();
                rsp.Close();
                return;
            }
            rsp.StatusCode = 200;
            rsp.ContentType = "application/octet-stream";
            rsp.Close(answer, false);
        }

        // A handler for the path, with the request decoded into TReq.
        void On<TReq>(string path, Func<Session, TReq, object> handler) where TReq : new()
        {
            mHandlers[path] = (session, bin) =>
            {
                var req = new TReq();
                req.CopyFromBinary(bin);
                return handler(session, req);
            };
        }

        // The server's program: GameServer [--port N] [--dev-code N]; runs until killed.
        public static int Main(string[] args)
        {
            int port = DefaultPort;
            int? devCode = null;
            for (int i = 0; i < args.Length; i += 2)
            {
                int value;
                if (i + 1 == args.Length || int.TryParse(args[i + 1], out value) == false || (args[i] != "--port" && args[i] != "--dev-code"))
                {
                    Console.Error.WriteLine("usage: GameServer [--port N] [--dev-code N]");
                    return 2;
                }
                if (args[i] == "--port")
                    port = value;
                else
                    devCode = value;
            }

            var server = new GameServer { DevCode = devCode, Log = Console.Out };
            server.Start(port);
            Console.WriteLine("GameServer listening on 127.0.0.1:" + port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
