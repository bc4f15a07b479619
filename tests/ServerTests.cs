/*
 * Drives the homegrown.server frame in-process, with no network. PlainServer wires a sql Storage
 * whose factory knows this assembly's types, a resolver that supplies ServerTestClock, and
 * sessions that use the base Crypto. Send builds a command through that factory, turns it into
 * request text with ToString, passes it to ProcessRequest under an id and parses the reply into a
 * new command of the same type. The tests check several things: the anonymous logon and its
 * recorded IP, dependency injection, the outdated flag and the answer to an unknown request. They
 * also check that a client whose every send throws still handles a second command.
 */
using System;
using homegrown.cryptography;
using homegrown.meta;
using homegrown.reflection;
using homegrown.server;
using Xunit;

namespace BM5Launcher.Tests
{
    // What the server frame is driven with: a logon anyone may send and a command that needs a
    // dependency filled in by the server.
    public class ServerTestUser : homegrown.data.Object, IUser
    {
        public string Language
        {
            get { return "de"; }
        }
    }

    public class ServerTestLogon : LogonCommand
    {
        /// <summary>
        /// Anonymous availability is what lets this logon run before any session exists, when the
        /// request id is only an address.
        /// </summary>
        public override CommandAvailabilityFlags Availability
        {
            get { return CommandAvailabilityFlags.Anonymous; }
        }

        /// <summary>
        /// Puts a user with ID 1 into Result; the reply's SessionID is what later requests are sent
        /// under.
        /// </summary>
        public override void Execute()
        {
            ServerTestUser user = new ServerTestUser();
            user.ID = 1;
            Result.Add(user);
            State = homegrown.command.CommandState.Finished;
        }
    }

    public class ServerTestClock
    {
        public string Now = "12:00";
    }

    public class ServerTestTime : Command
    {
        /// <summary>
        /// Filled by the server's DependencyResolver before Execute; if the resolver gave null,
        /// Execute would fail on Clock.Now, so the 12:00 message proves the injection happened.
        /// </summary>
        [Dependency]
        public ServerTestClock Clock { get; set; }

        public override void Execute()
        {
            Message = Clock.Now;
            State = homegrown.command.CommandState.Finished;
        }
    }

    public class ServerTests
    {
        class ClockResolver : IDependencyResolver
        {
            public object GetDependency(Type type)
            {
                // Every other requested type gets null.
                return type == typeof(ServerTestClock) ? new ServerTestClock() : null;
            }
        }

        // The frame as a server program sets it up: the base crypto passes text through as it is.
        class PlainServer : Server
        {
            public PlainServer()
            {
                Storage = new homegrown.data.sql.Storage();
                // Registers this test assembly so GetClass can create ServerTestLogon,
                // ServerTestTime and ServerTestUser.
                Storage.Factory.LoadAssembly(typeof(ServerTests).Assembly);
                DependencyResolver = new ClockResolver();
            }

            public override Session NewSession()
            {
                Session session = new Session(this);
                session.SessionID = GenerateSessionID();
                session.Storage = Storage;
                session.Crypto = new Crypto();
                return session;
            }

            public override AnonymousSession NewAnonymousSession()
            {
                AnonymousSession session = new AnonymousSession(this);
                session.Storage = Storage;
                session.Crypto = new Crypto();
                session.InitCommands();
                return session;
            }
        }

        // Sends a new command of the type as a client does and reads the reply back into one.
        static T Send<T>(Server server, string id, int counter) where T : Command
        {
            // The command is made from the factory's class rather than with new, so the request
            // and the reply object are both built the way the server's storage builds them.
            Class type = server.Storage.Factory.GetClass(typeof(T));
            Command c = (Command)type.NewObject();
            c.ClientCounter = counter;
            T reply = (T)type.NewObject();
            // The id is an address for the first, anonymous call and a session id afterwards; the
            // reply text is parsed over a fresh object so no request values are left in it.
            reply.Parse(server.ProcessRequest(id, c.ToString()));
            return reply;
        }

        class UnreachableClient : Client
        {
            protected override Crypto GetCrypto()
            {
                return new Crypto();
            }

            public override string SendCommand(string s)
            {
                throw new System.Net.WebException("unreachable");
            }
        }

        [Fact]
        public void AClientWithoutLoggerTakesTheNextCommandAfterAFailedSend()
        {
            Client client = new UnreachableClient();
            // The same command object is executed twice; the assertion checks the message the
            // client leaves on it after the second failed send.
            Command time = (Command)new PlainServer().Storage.Factory.GetClass(typeof(ServerTestTime)).NewObject();

            client.ExecuteCommand(time);
            client.ExecuteCommand(time);

            Assert.Equal("Leere Antwort vom Server", time.Message);
        }

        [Fact]
        public void ASessionLogsOnAnonymouslyAndThenRunsCommandsWithDependenciesAndTheOutdatedFlag()
        {
            PlainServer server = new PlainServer();

            string sid = Send<ServerTestLogon>(server, "10.0.0.7", 0).SessionID;
            Assert.Equal("10.0.0.7", server.GetSession(sid).IP);

            ServerTestTime time = Send<ServerTestTime>(server, sid, 1);
            Assert.Equal("12:00", time.Message);
            Assert.Equal(ServerError.None, time.ServerError);

            server.SetAllSessionsOutdated();
            // Counter 2 follows 1 from the previous request; after SetAllSessionsOutdated, the
            // same session's next command comes back marked SessionOutdated.
            Assert.Equal(ServerError.SessionOutdated, Send<ServerTestTime>(server, sid, 2).ServerError);

            // Text that names no known command gets the plain string bad request instead of a
            // serialized reply.
            Assert.Equal("bad request", server.ProcessRequest(sid, "<nosuchcommand/>"));
        }
    }
}
