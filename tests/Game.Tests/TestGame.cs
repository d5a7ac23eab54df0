using System;
using System.IO;
using UnityEngine;

namespace Game.Tests
{
    // Starts the game as the start program does, on fresh local data, and drives it with the start program's
    // commands; disposing it ends the game.
    public sealed class TestGame : IDisposable
    {
        public readonly string DataDir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

        public TestGame()
        {
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
            Restart();
        }

        // A new start on the same local data.
        public void Restart()
        {
            Host.Reset();
            Example.Program.Start();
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
            Directory.Delete(DataDir, true);
        }
    }
}
