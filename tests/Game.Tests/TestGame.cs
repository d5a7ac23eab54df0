using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using GameServerStandIn;
using UnityEngine;

namespace Game.Tests
{
    // Starts the game as the start program does, on fresh local data and, unless asked not to, with the
    // server stand-in on its port in this process; drives it with the start program's commands. Disposing
    // it ends the game and the server.
    public sealed class TestGame : IDisposable
    {
        public readonly GameServer Server;
        public string DataDir { get; private set; }
        readonly List<string> mDataDirs = new List<string>();
        readonly FileStream mPortLock = LockPort();

        // The engine stand-in's URL setting, as start.sh sets it: the dev server and the datasheet download here.
        public const string UrlMap = "http://192.168.0.2:5679/=http://127.0.0.1:5679/ https://drive.google.com/=http://127.0.0.1:5679/drive/";

        public TestGame(bool withServer = true)
        {
            Environment.SetEnvironmentVariable("GAME_URL_MAP", UrlMap);
            if (withServer)
            {
                Server = new GameServer();
                Server.Start();
            }
            NewDevice();
        }

        // The game on another device: fresh local data, so the server makes a new account.
        public void NewDevice()
        {
            DataDir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
            mDataDirs.Add(DataDir);
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
            Restart();
        }

        // A new start on the same local data.
        public void Restart()
        {
            Host.Reset();
            Example.Program.Start();
        }

        // The game always asks the same port: a lock file keeps test runs of other checkouts and start.sh
        // from meeting there.
        static FileStream LockPort()
        {
            var path = Path.Combine(Path.GetTempPath(), "game-server-5679.lock");
            while (true)
            {
                try
                {
                    return new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                }
                catch (IOException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        // What a command of the start program prints.
        public string Do(string command)
        {
            var output = new StringWriter();
            Example.Program.Run(command.Split(' '), output);
            return output.ToString();
        }

        public void Dispose()
        {
            Host.Reset();
            if (Server != null)
                Server.Stop();
            foreach (var dir in mDataDirs)
                Directory.Delete(dir, true);
            mPortLock.Dispose();
        }
    }
}
