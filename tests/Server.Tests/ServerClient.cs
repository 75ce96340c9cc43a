/*
 * Starts a TelephonyServer from server.config next to the test binaries, moved to an OS-chosen
 * port and the TestDb database. It then builds a Core by hand, creating each message processor and
 * hooking the login and settings events before connecting. The constructor returns after a login
 * result and, unless waitSettings is false, after the first settings completion. WaitFor is the
 * polling helper used across the tests, and Type passes console commands to the server. Dispose
 * closes the Core before stopping the server.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using CIDLL;
using Core;
using DbUpdates.Tests;
using LaNet.PROTOCOL;
using LaNet.Utilits;
using Server;

namespace Server.Tests
{
    /// <summary>
    /// The server stand-in on a free loopback port (its shipped config, the database of TestDb) and one Core
    /// connected to it as in SetupGDandProcessors, minus the WPF colour table.
    /// </summary>
    public sealed class ServerClient : IDisposable
    {
        public TelephonyServer Server;
        public global::Core.Core Core;
        public GeneralData LoginResult;
        /// <summary>
        /// Incremented with Interlocked, so the count stays exact if completion events come from
        /// another thread.
        /// </summary>
        public int SettingsCompleted;

        static ServerClient()
        {
            // After the settings Core loads its EF models on a thread of its own (see NoDbInitializer).
            NoDbInitializer.Use();
        }

        public ServerClient(string login = "agent1", string psw = "1111", bool waitSettings = true, string pbxModel = null,
            bool refusedFirst = false)
        {
            ServerConfig config = ServerConfig.Load(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "server.config"));
            config.PbxModel = pbxModel ?? config.PbxModel;
            // Port 0 lets the OS choose a free port, which is read back from Server.Port after
            // Start.
            config.Port = 0;
            config.ToolsServiceAddress = "";
            config.PgIp = TestDb.Host;
            config.PgPort = TestDb.Port;
            config.MainDbName = config.CallsDbName = TestDb.Database;
            config.PgLogin = TestDb.User;
            config.PgPassword = EnrDcr.EnrResult(TestDb.Password);
            Server = new TelephonyServer(config);
            Server.Start();

            Core = new global::Core.Core();
            Core.settings = new Settings();
            Core.gd = new GeneralData { serverIP = "127.0.0.1", serverPort = Server.Port.ToString(), login = login, psw = psw, clientType = "test" };
            // Every slot starts as the shared empty reference, which the cancel test later
            // compares with Assert.Same.
            Core.room = new byte[Core.settings.max_rows][];
            for (int i = 0; i < Core.settings.max_rows; i++) Core.room[i] = Core.empty;
            Core.CallStArray = new CallState[Core.settings.max_rows];
            // All processors exist before StartConnection, so messages that arrive during login
            // have handlers.
            Core.settingsMessProcessor = new SettingsMessagesProcessor(Core);
            Core.notificationProcessor = new NotificationProcessor(Core);
            Core.heartbeatProcessor = new HeartbeatProcessor(Core);
            Core.callMessProcessor = new CallMessagesProcessor(Core);
            Core.smsProcessor = new SMS_Processor(Core);
            Core.ackMessProcessor = new AckMessagesProcessor(Core);
            Core.chatProcessor = new ChatProcessor(Core);
            Core.logicMaintenanceProcessor = new LogicMaintenanceMessagesProcessor(Core);
            Core.cdrProcessor = new CDR_Processor(Core);
            Core.LoginHandlerEvent += gd => LoginResult = gd;
            Core.SettingsCompletedHandlerEvent += () => Interlocked.Increment(ref SettingsCompleted);

            if (refusedFirst)
            {
                // A first try at a port where nothing listens.
                Core.gd.serverPort = "1";
                // Connecting must fail at this port, or the retry path would not be exercised.
                Assert(!Core.StartConnection(), "refused");
                // The real port is put back so the second StartConnection reaches the server.
                Core.gd.serverPort = Server.Port.ToString();
            }
            Assert(Core.StartConnection(), "connected");
            WaitFor(() => LoginResult != null, "login result");
            if (waitSettings) WaitFor(() => SettingsCompleted > 0, "settings");
        }

        /// <summary>Types a command at the server's console.</summary>
        public string Type(string command)
        {
            return Server.Execute(command);
        }

        /// <summary>
        /// Polls every 20 ms and throws TimeoutException once 5 seconds have passed. A condition
        /// that is already true returns at once.
        /// </summary>
        public static void WaitFor(Func<bool> condition, string what)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > 5000) throw new TimeoutException("waiting for " + what);
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Throws InvalidOperationException instead of an xUnit failure, so a constructor failure
        /// reads "not connected" or "not refused".
        /// </summary>
        private static void Assert(bool condition, string what)
        {
            if (!condition) throw new InvalidOperationException("not " + what);
        }

        public void Dispose()
        {
            // Core is closed first, while the server is still up to see it go.
            Core.Close();
            Server.Stop();
        }
    }
}
