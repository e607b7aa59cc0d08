/*
 * Runs the host as a second dotnet process in server mode, in its own temporary folder, and drives
 * it by writing console commands to its standard input. The process's output lines are collected
 * on another thread and read back in order, so each typed command waits for its answer before the
 * test goes on. Each test then starts an in-process World joined to that port and steps its clock
 * with Until until the synced state settles. The tests check that server values reach the client,
 * that local values come back on leaving, and that they never reach the client's settings file.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CyleVel.Shared;
using Xunit;

namespace MountainBikes.Tests
{
    public class ServerTests
    {
        /// <summary>Another process: the host as a server, in its own folder, typed into through its input.</summary>
        private sealed class Server : IDisposable
        {
            /// <summary>
            /// Loopback port that the server process listens on and that clients join.
            /// </summary>
            internal readonly int Port;
            private readonly Process _p;
            /// <summary>
            /// The server's working directory, so its files stay apart from the client World's
            /// folder.
            /// </summary>
            private readonly string _dir = Directory.CreateTempSubdirectory("mountainbikes-server-").FullName;
            /// <summary>
            /// Filled by the output handler on a reader thread and drained by Await, which makes
            /// the two threads hand lines over safely.
            /// </summary>
            private readonly BlockingCollection<string> _out = new BlockingCollection<string>();

            internal Server(bool mod)
            {
                // Binding to port 0 makes the OS choose a free port; the listener is stopped again
                // so the server process can bind that port itself.
                var l = new TcpListener(IPAddress.Loopback, 0);
                l.Start();
                Port = ((IPEndPoint)l.LocalEndpoint).Port;
                l.Stop();
                string host = Path.Combine(AppContext.BaseDirectory, "Host.dll");
                // With mod false the server gets " --no-mod" appended to its arguments.
                var info = new ProcessStartInfo("dotnet", $"\"{host}\" --server {Port}" + (mod ? "" : " --no-mod"))
                    { WorkingDirectory = _dir, RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
                _p = Process.Start(info);
                // Data is null when the stream closes, so that event adds nothing.
                _p.OutputDataReceived += (s, e) => { if (e.Data != null) _out.Add(e.Data); };
                _p.BeginOutputReadLine();
                // The constructor returns only once the world is up; otherwise it throws
                // TimeoutException.
                Await("world started");
            }

            internal void Type(string line, string answer)
            {
                _p.StandardInput.WriteLine(line);
                Await(answer);
            }

            /// <summary>
            /// Each TryTake waits up to 30 seconds for the next line, and the wait restarts after
            /// every line. Lines that don't match are consumed and dropped, so output seen by one
            /// wait can't satisfy a later one.
            /// </summary>
            private void Await(string text)
            {
                while (_out.TryTake(out var line, 30000)) if (line.Contains(text)) return;
                throw new TimeoutException("the server never printed " + text);
            }

            public void Dispose()
            {
                // Kill(true) also ends child processes; InvalidOperationException is ignored so
                // Dispose still continues.
                try { _p.Kill(true); _p.WaitForExit(5000); } catch (InvalidOperationException) { }
                // A folder that can't be deleted is left behind instead of failing the test.
                try { Directory.Delete(_dir, true); } catch (IOException) { }
            }
        }

        /// <summary>
        /// Up to 400 rounds of 0.02 s game time (8 s in all), each followed by 15 ms of real sleep
        /// so the server process can answer. The final Assert re-checks done, so a timeout fails
        /// the test.
        /// </summary>
        private static void Until(Func<bool> done)
        {
            for (int i = 0; i < 400 && !done(); i++) { Host.Game.Run(0.02f); Thread.Sleep(15); }
            Assert.True(done());
        }

        [Fact]
        public void Client_TakesTheServersValues_AndGetsItsOwnBackOnLeaving()
        {
            using var server = new Server(true);
            // The server value is set before joining, so the client picks it up when it connects.
            server.Type("set 1 - Driving.CruiseSpeed 12", "CruiseSpeed = 12");
            using var w = new World(null, "--join", server.Port.ToString());
            Until(() => Plugin.Synced.Server == ServerSettings.ServerMod.Synced);
            Assert.Equal(12f, Plugin.Cruise.Value);
            server.Type("set 3 - Building.Cost Wood:7", "Cost = Wood:7");
            Until(() => Plugin.Cost.Value == "Wood:7");
            Assert.Contains("Mountain bike - A pedal bike for roads and trails. Ride it with the movement keys; its rider can paint it. - Wood x7 (at Workbench)", w.Do("pieces"));
            // The file still holds the default 9.5 while 12 is in effect, so synced values stay
            // out of the client's file.
            Assert.Contains("CruiseSpeed = 9.5", File.ReadAllText(Path.Combine(w.Dir, Plugin.Guid + ".cfg")));

            ZNet.instance.Disconnect();
            w.Run(0.1f);
            Assert.Equal(ServerSettings.ServerMod.Local, Plugin.Synced.Server);
            Assert.Equal(9.5f, Plugin.Cruise.Value);
            Assert.Contains("- Fine wood x6, Bronze x4, Leather scraps x4, Resin x6 (at Workbench)", w.Do("pieces"));
        }

        [Fact]
        public void Client_OfServerWithoutTheMod_IsToldOnce_AndCannotBuild()
        {
            using var server = new Server(false);
            using var w = new World(null, "--join", server.Port.ToString());
            int changes = 0;
            Plugin.Synced.ServerChanged += () => changes++;
            // Nine seconds in two slices, with their output joined so the center message can be
            // counted across both.
            string shown = w.Run(6f) + w.Run(3f);
            Assert.Equal(ServerSettings.ServerMod.Missing, Plugin.Synced.Server);
            // ServerChanged must fire exactly once, for the switch to Missing.
            Assert.Equal(1, changes);
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(shown, @"\[Center\] This server does not have MountainBikes"));
            Assert.DoesNotContain("Mountain bike", w.Do("pieces"));
            Assert.Equal("the hammer offers no dh_bike here\n", w.Do("build"));
        }

        [Fact]
        public void Client_SavingItsOwnSettingWhileJoined_KeepsTheServersValuesOutOfItsFile()
        {
            using var server = new Server(true);
            server.Type("set 1 - Driving.CruiseSpeed 12", "CruiseSpeed = 12");
            using var w = new World(null, "--join", server.Port.ToString());
            Until(() => Plugin.Cruise.Value == 12f);
            // Saving a local setting while joined rewrites the file, which is the case being
            // tested.
            w.Do("set 2 - Look.ShowControls false");
            ZNet.instance.Disconnect();
            w.Run(0.1f);
            string cfg = File.ReadAllText(Path.Combine(w.Dir, Plugin.Guid + ".cfg"));
            Assert.Contains("ShowControls = false", cfg);
            Assert.Contains("CruiseSpeed = 9.5", cfg);
        }
    }
}
