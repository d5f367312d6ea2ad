/*
 * Exercises the networking over real loopback sockets on port 1337. It covers Connection reading a
 * client's lines, the host's and guest's handshakes in CreateGameState and JoinGameState, and the
 * messages InMultiplayerGameState sends and applies. Private fields are read by reflection through
 * Field. Tests close their sockets and clean up the states they make, since the next test listens
 * on the same port. Match wires one state to a peer played by the test. The game states are built
 * and updated on the game thread through GameHost.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Xunit;

namespace MirrorMatch.Tests
{
    public class NetworkTests
    {
        /// <summary>
        /// Up to 100 refused attempts are retried 20 ms apart; the filter lets the 101st failure
        /// escape, about two seconds in.
        /// </summary>
        static TcpClient ConnectWhenListening(int port)
        {
            for (int i = 0; ; i++)
            {
                try
                {
                    return new TcpClient("127.0.0.1", port);
                }
                catch (SocketException) when (i < 100)
                {
                    Thread.Sleep(20);
                }
            }
        }

        static void Send(TcpClient client, string line)
        {
            // Each message ends in a newline, as the lines Connection reads do.
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(line + "\n");
            client.GetStream().Write(bytes, 0, bytes.Length);
        }

        static T Field<T>(object owner, string name)
        {
            // The field must exist on the owner's runtime type; a wrong name makes GetField return
            // null and the call throw.
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        [Fact]
        public void ConnectionReadsTheClientsLinesAndCleanupFreesThePort()
        {
            // The connection listens on 1337 before the client dials in.
            Connection connection = new Connection(1337);
            List<string> messages = new List<string>();
            using (TcpClient client = ConnectWhenListening(1337))
            {
                foreach (string line in new[] { "<move pos_x='1' pos_y='2'></move>", "second" })
                {
                    Send(client, line);
                    string message = null;
                    // ReadMessage gives null while no line is there, so it is polled every 10 ms
                    // for up to about two seconds.
                    for (int i = 0; i < 200 && message == null; i++)
                    {
                        Thread.Sleep(10);
                        message = connection.ReadMessage();
                    }
                    messages.Add(message);
                }
                Assert.True(connection.isConnected());
                // Cleanup runs before the client closes; the second Connection on 1337 below needs
                // the port released.
                connection.Cleanup();
            }
            Assert.Equal(new[] { "<move pos_x='1' pos_y='2'></move>", "second" }, messages);

            // Cleanup freed the port. Lines that arrive together are each read, though no bytes
            // follow them.
            Connection again = new Connection(1337);
            messages.Clear();
            using (TcpClient client = ConnectWhenListening(1337))
            {
                Send(client, "first\nsecond");
                // Polls until both lines are read or about two seconds pass.
                for (int i = 0; i < 200 && messages.Count < 2; i++)
                {
                    Thread.Sleep(10);
                    string message = again.ReadMessage();
                    if (message != null)
                        messages.Add(message);
                }
                again.Cleanup();
            }
            Assert.Equal(new[] { "first", "second" }, messages);
        }

        static GameTime Frame(int frame)
        {
            // Frame n reports 16n ms in all and 16 ms elapsed, so frame 2 is at 32 ms.
            return new GameTime(TimeSpan.FromMilliseconds(16 * frame), TimeSpan.FromMilliseconds(16));
        }

        [Fact]
        public void CreateGameDialsBackOnceTheGuestListensAndStartsAsMaster()
        {
            GameHost.InGame((game) =>
            {
                // Constructing the state opens its Connection on 1337, which the guest then
                // reaches.
                CreateGameState state = new CreateGameState();
                Connection connection = Field<Connection>(state, "connection");
                using (TcpClient guest = ConnectWhenListening(1337))
                {
                    // Waits up to about a second for the connection to see the guest.
                    for (int i = 0; i < 100 && !connection.isConnected(); i++)
                        Thread.Sleep(10);

                    // On one machine the host dials back to its own port: with its listener
                    // stopped, that is a guest whose listener is not open yet.
                    Field<TcpListener>(connection, "tcpListener").Stop();
                    // With no listener on 1337 the dial-back fails, and the state stays put.
                    state.Update(Frame(1));
                    Assert.Null(state.NextState);

                    // A listener now plays the guest on 1337, and the next Update dials it.
                    TcpListener guestListener = new TcpListener(IPAddress.Any, 1337);
                    guestListener.Start();
                    state.Update(Frame(2));
                    // Blocks until the state's dial-back arrives.
                    using (TcpClient dialedBack = guestListener.AcceptTcpClient())
                    {
                        guestListener.Stop();
                        Assert.IsType<InMultiplayerGameState>(state.NextState);
                        Assert.Equal("Master", Field<Player>(state.NextState, "localPlayer").Id);
                        // The sockets are closed and the next state cleaned up so that 1337 is
                        // free again.
                        Field<TcpClient>(state, "tcpClient").Close();
                        state.NextState.Cleanup();
                    }
                }
            });
        }

        [Fact]
        public void JoinGameStaysOnARefusedAddressAndStartsAsSlaveOnAListeningOne()
        {
            JoinGameState state = null;
            bool stayedOnRefusal = false;
            try
            {
                // Frame 1 builds the state, types ::1, moves the pointer near the bottom-left
                // corner and holds Return down; each later frame updates the state from here.
                GameHost.Play((game, frame) =>
                {
                    if (frame == 1)
                    {
                        state = new JoinGameState();
                        state.LoadContent();
                        Field<XnaTextField>(state, "ipTextField").SetText("::1");
                        GameHost.MoveMouse(game, 10, game.WindowHeight - 10);
                        GameHost.Xdo("keydown Return");
                        return true;
                    }
                    state.Update(Frame(frame));
                    // Thirty frames give the refused ::1 attempt time; then the address changes to
                    // one the listener accepts.
                    if (frame == 30)
                    {
                        // The state listens on 1337 for IPv4 only, so ::1 refuses.
                        stayedOnRefusal = state.NextState == null;
                        Field<XnaTextField>(state, "ipTextField").SetText("127.0.0.1");
                    }
                    // Play stops as soon as the state has a next one, or after 120 frames.
                    return state.NextState == null;
                }, 120);
            }
            finally
            {
                // A held Return would reach the tests that follow.
                GameHost.Xdo("keyup Return");
            }

            Assert.True(stayedOnRefusal);
            Assert.IsType<InMultiplayerGameState>(state.NextState);
            Assert.Equal("Slave", Field<Player>(state.NextState, "localPlayer").Id);
            // The slave's client is closed here, and Cleanup runs back on the game thread.
            Field<TcpClient>(state.NextState, "client").Close();
            GameHost.InGame((game) => state.NextState.Cleanup());
        }

        /// <summary>
        /// A match as the host's InMultiplayerGameState plays it, against a peer of the test's own:
        /// the state sends to the peer through its client and reads the peer through its Connection.
        /// </summary>
        class Match : IDisposable
        {
            public InMultiplayerGameState State;
            /// <summary>
            /// Writes into the state's Connection on 1337 as the peer's messages.
            /// </summary>
            public TcpClient PeerOut;
            /// <summary>
            /// Reads what the state sends through its client, line by line.
            /// </summary>
            public StreamReader PeerIn;
            TcpListener peerListener;
            TcpClient peerAccepted;
            int frame;

            public Match()
            {
                Connection connection = new Connection(1337);
                // Port 0 lets the system choose a free port for the peer's listener.
                this.peerListener = new TcpListener(IPAddress.Loopback, 0);
                this.peerListener.Start();
                TcpClient client = new TcpClient("127.0.0.1", ((IPEndPoint)this.peerListener.LocalEndpoint).Port);
                // The connect above already completed into the listener's backlog, so accepting on
                // the same thread does not block.
                this.peerAccepted = this.peerListener.AcceptTcpClient();
                this.PeerIn = new StreamReader(this.peerAccepted.GetStream());
                this.PeerOut = ConnectWhenListening(1337);
                // The state sends through client, reads through connection, and plays as Master.
                this.State = new InMultiplayerGameState(client, connection, ResourceManager.Instance.GetLevel("CircleArena"), "Master");
                this.State.LoadContent();
            }

            public Player Player(string name)
            {
                return Field<Player>(this.State, name);
            }

            /// <summary>
            /// Read afresh on every access.
            /// </summary>
            public ScoreData Score { get { return Field<ScoreData>(this.State, "scoreData"); } }

            /// <summary>
            /// Sends the peer's line and updates the state until it has read it.
            /// </summary>
            public void Receive(string line, Func<bool> applied)
            {
                Send(this.PeerOut, line);
                // Up to 200 updates 5 ms apart; frame keeps counting across calls, so game time
                // only moves forward.
                for (int i = 0; i < 200 && !applied(); i++)
                {
                    this.frame++;
                    this.State.Update(Frame(this.frame));
                    Thread.Sleep(5);
                }
                Assert.True(applied(), "not applied: " + line);
            }

            public void Dispose()
            {
                // The state is cleaned up before the peer's sockets and listener close.
                this.State.Cleanup();
                this.PeerOut.Close();
                this.peerAccepted.Close();
                this.peerListener.Stop();
            }
        }

        [Fact]
        public void MatchSendsItsPlayerAndAppliesThePeersMessages()
        {
            int playersBefore = 0;
            int playersAfter = 0;
            GameHost.InGame((game) =>
            {
                // Numbers go over the wire the same way whatever the regional settings.
                CultureInfo before = CultureInfo.CurrentCulture;
                // A clone of the invariant culture with comma decimals and dot grouping, so any
                // number written by the current culture would show in what is sent.
                CultureInfo commaCulture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
                commaCulture.NumberFormat.NumberDecimalSeparator = ",";
                commaCulture.NumberFormat.NumberGroupSeparator = ".";
                CultureInfo.CurrentCulture = commaCulture;
                try
                {
                    playersBefore = GameObjectManager.GetInstance().DynamicEntities.Count;
                    using (Match match = new Match())
                    {
                        Player local = match.Player("localPlayer");
                        Player online = match.Player("onlinePlayer");
                        List<Vector2> ray = Field<List<Vector2>>(match.State, "recvPointList");
                        // The half makes the decimal separator show in what the state sends.
                        local.Position = new Vector2(60.5f, 70);
                        // Set so that the state sends the local player's move.
                        local.UpdatePosition = true;

                        // One line carries every kind of message; the score comes last, so waiting
                        // on it waits for all. The peer's score counts for Slave.
                        match.Receive("<move pos_x='300' pos_y='400'></move><dir x='0' y='1'></dir>" +
                            "<ray start_x='1' start_y='2' end_x='3' end_y='4'></ray>" +
                            "<hitplayer player_id='Master' hp='50'></hitplayer><score amount='12.5'></score>",
                            () => match.Score.ScoreBoard["Slave"] == 12.5f);
                        Assert.Equal(new Vector2(300, 400), online.Position);
                        Assert.Equal(new Vector2(0, 1), online.Direction);
                        Assert.Equal(new[] { new Vector2(1, 2), new Vector2(3, 4) }, ray);
                        Assert.Equal(50f, local.Health);

                        // Moved again so that the death's reset to (50, 50) can be seen.
                        local.Position = new Vector2(60, 70);
                        match.Receive("<raystop></raystop><death player_id='Master'></death>", () => ray.Count == 0);
                        Assert.Equal(new Vector2(50, 50), local.Position);
                        Assert.Equal(100f, local.Health);
                        Assert.Equal(1, match.Score.VictoryBoard["Slave"]);

                        // The first line sent, during the first Receive, still has the 60.5
                        // position, written with a dot under the comma culture, along with raystop
                        // and a zero score.
                        string sent = match.PeerIn.ReadLine();
                        Assert.Contains("<move pos_x='60.5' pos_y='70'></move>", sent);
                        Assert.Contains("<raystop></raystop>", sent);
                        Assert.Contains("<score amount='0'></score>", sent);
                    }
                    // Counted after Dispose, so Cleanup must have taken both players out.
                    playersAfter = GameObjectManager.GetInstance().DynamicEntities.Count;
                }
                finally
                {
                    // The game thread serves the tests that follow.
                    CultureInfo.CurrentCulture = before;
                }
            });

            Assert.Equal(playersBefore, playersAfter);
        }

        [Fact]
        public void MalformedMessageIsSkippedAndThirdVictoryEndsTheMatch()
        {
            GameHost.InGame((game) =>
            {
                using (Match match = new Match())
                {
                    Player online = match.Player("onlinePlayer");
                    // Each malformed line is read up to its fault: the dir before it still counts.
                    match.Receive("<dir x='0' y='-1'></dir><move pos_x='oops' pos_y='1'></move>", () => online.Direction == new Vector2(0, -1));
                    // A line cut off mid-tag: the dir before it still applies.
                    match.Receive("<dir x='1' y='0'></dir><move pos_x='5'", () => online.Direction == new Vector2(1, 0));
                    // A well-formed line after the bad ones is still read.
                    match.Receive("<move pos_x='5' pos_y='6'></move>", () => online.Position == new Vector2(5, 6));
                    Assert.Null(match.State.NextState);

                    // Three deaths of Master in one line give the peer its third victory, and the
                    // state moves to GameOverState.
                    match.Receive("<death player_id='Master'></death><death player_id='Master'></death>" +
                        "<death player_id='Master'></death>", () => match.State.NextState != null);
                    Assert.IsType<GameOverState>(match.State.NextState);
                }
            });
        }
    }
}
