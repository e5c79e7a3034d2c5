/*
 * Exercises the Server as clients see it: over a real TCP remoting connection to a child process,
 * and directly for login and idle timeout, logout and return, polling by revision, proposals,
 * watching rooms and finished records, a temporary study board and chat. Most tests begin with
 * Go.NewServer so no state carries over, and Go.Start seats alice as black against bob under the
 * key alice-bob.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using KomiGo;
using Xunit;

public class ServerTests
{
    [Fact]
    public void StartServesClientsOverTcp()
    {
        String dir = AppDomain.CurrentDomain.BaseDirectory;
        // Deleting the save file removes state that earlier tests wrote there.
        File.Delete(Path.Combine(dir, "Data.txt"));
        // Binding to port 0 lets the system pick a free port; the listener is stopped so the child
        // can open its channel on that port.
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        Int32 port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        ProcessStartInfo psi = new ProcessStartInfo("mono", "GoServer.exe " + port)
        {
            WorkingDirectory = dir, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
        };
        using (Process p = Process.Start(psi))
        {
            // The first line Main prints is the server URL, which also shows that the child is
            // listening.
            Assert.EndsWith(":" + port + "/Server", p.StandardOutput.ReadLine());
            // A TcpChannel without a port is client-only; Activator.GetObject returns a proxy, so
            // each call below runs in the child.
            ChannelServices.RegisterChannel(new TcpChannel(), false);
            Server s = (Server)Activator.GetObject(typeof(Server), "tcp://localhost:" + port + "/Server");
            String key = Go.Start(s, 9, 0, 6.5);
            Go.Put(s, key, 2, 2, 6, 6);
            Status st = s.GetStatus(-1, "bob");
            Assert.Equal(2, st.PlayerList.Count);
            Assert.Equal(key, st.MatchPlay.Key);
            Assert.Equal(IgoState.White, st.MatchPlay.Play.Ban[6, 6]);
            Assert.Equal("aliceの番(3手目)", st.MatchPlay.Play.Message);
            // A blank line ends Console.ReadLine in Main, and the process is given ten seconds to
            // exit.
            p.StandardInput.WriteLine();
            Assert.True(p.WaitForExit(10000));
        }
    }

    [Fact]
    public void LoginRefusesSymbolsNamesInUseAndDropsIdlePlayers()
    {
        Server s = Go.NewServer();
        // Names with a space or a period are refused, as is a name already logged in.
        Assert.False(s.AddPlayer("a b"));
        Assert.False(s.AddPlayer("a.b"));
        Assert.True(s.AddPlayer("alice"));
        Assert.False(s.AddPlayer("alice"));
        Assert.True(s.AddPlayer("bob"));
        // Backdating alice's last access by four seconds makes her idle, so the next login drops
        // her.
        s.GetPlayer("alice").Access = DateTime.Now.AddSeconds(-4);
        Assert.True(s.AddPlayer("carol"));
        Assert.Null(s.GetPlayer("alice"));
        Assert.Equal(new[] { "carol" }, s.GetWatcher("bob"));
        Assert.Equal(2, s.GetPlayerList().Count);
    }

    [Fact]
    public void LogoutDropsProposalsAndLeavesEveryGameAndLoginSeatsAgain()
    {
        Server s = Go.NewServer();
        String key = Go.Start(s, 9, 0, 6.5);
        // Logging out marks the player's games as away, and a second logout of the same name
        // fails.
        Assert.True(s.DelPlayer("alice"));
        Assert.False(s.DelPlayer("alice"));
        Assert.EndsWith("退席中", Go.Play(s, "bob").Message);
        // Logging back in returns alice to her single game, whose message shows her turn again.
        Assert.True(s.AddPlayer("alice"));
        Assert.Equal(key, s.GetPlayer("alice").CurrentKey);
        Assert.Equal("aliceの番(1手目)", Go.Play(s, "bob").Message);

        s.AddPlayer("carol");
        // alice goes to the lobby and starts a second game with carol, so she is in two games when
        // she logs out.
        Assert.True(s.MoveMatchPlay(null, "alice"));
        Assert.True(s.Propose(Go.Condition("alice", "carol", "alice", 9, 0, 6.5)));
        Assert.True(s.AcceptPropose("alice"));
        Assert.True(s.Propose(Go.Condition("bob", "alice", "bob", 9, 0, 6.5)));
        Assert.True(s.DelPlayer("alice"));
        // Logging out also drops the proposal bob made to her.
        Assert.False(s.ExistPropose("bob"));
        Assert.EndsWith("退席中", Go.Play(s, "bob").Message);
        Assert.EndsWith("退席中", Go.Play(s, "carol").Message);
        Assert.True(s.AddPlayer("alice"));
        // With two games open she returns to no room, yet the game with carol shows her turn
        // again.
        Assert.Null(s.GetPlayer("alice").CurrentKey);
        Assert.Equal("aliceの番(1手目)", Go.Play(s, "carol").Message);
    }

    [Fact]
    public void PollGivesLobbyProposalsAndNothingWhenUnchanged()
    {
        Server s = Go.NewServer();
        // Polling for a name that is not logged in gives null.
        Assert.Null(s.GetStatus(-1, "alice"));
        s.AddPlayer("alice");
        s.AddPlayer("bob");
        Status st = s.GetStatus(-1, "alice");
        Assert.Null(st.MatchPlay.Key);
        Assert.Null(st.MatchPlayList);
        Assert.Null(st.ProposeList);
        // Passing back the returned Revision gives null while nothing has changed, whereas -1 asks
        // for a full status.
        Assert.Null(s.GetStatus(st.Revision, "alice"));

        s.Propose(Go.Condition("alice", "bob", "", 13, 2, 0));
        // ExistMC is set for the player who proposed and not for the one asked.
        Assert.True(s.GetStatus(-1, "alice").ExistMC);
        st = s.GetStatus(-1, "bob");
        Assert.False(st.ExistMC);
        // An empty FirstPlayer is shown as nigiri, and a komi of 0 as none.
        Assert.Equal("aliceさんからの対局の申込みです\r\n 盤面：13×13\r\n 先手：ニギリ\r\n コミ：なし\r\n 置石：2石\r\n", st.ProposeList[0].Message);
    }

    [Fact]
    public void ProposeOnceCancelAndAcceptWithNigiri()
    {
        Server s = Go.NewServer();
        s.AddPlayer("alice");
        s.AddPlayer("bob");
        Assert.False(s.AcceptPropose("alice"));
        Assert.True(s.Propose(Go.Condition("alice", "bob", "", 9, 0, 6.5)));
        // alice may have only one proposal out; a second one, even with other terms, is refused
        // until she cancels.
        Assert.False(s.Propose(Go.Condition("alice", "bob", "bob", 9, 0, 6.5)));
        Assert.True(s.ExistPropose("alice"));
        Assert.True(s.CancelPropose("alice"));
        Assert.False(s.ExistPropose("alice"));
        Assert.False(s.CancelPropose("alice"));

        s.Propose(Go.Condition("alice", "bob", "", 9, 0, 6.5));
        Assert.True(s.AcceptPropose("alice"));
        Status st = s.GetStatus(-1, "bob");
        // With nigiri either player may take black, and the key is black's name then white's.
        Assert.Contains(st.MatchPlay.Key, new[] { "alice-bob", "bob-alice" });
        Assert.Equal(st.MatchPlay.Key, s.GetPlayer("alice").CurrentKey);
        Assert.Equal(st.MatchPlay.Play.Title(st.MatchPlay.Key), st.MatchPlayList[0]);
        Assert.Single(s.GetMatchPlayIDList());
    }

    [Fact]
    public void RoomsWatchGamesAndViewRecords()
    {
        Server s = Go.NewServer();
        String key = Go.Start(s, 9, 0, 6.5);
        s.AddPlayer("carol");
        Assert.Equal(new[] { 0, 1 }, s.GetMatchPlayIDList()[0]);
        // Moving to an unknown key fails; carol then watches the game as a third person.
        Assert.False(s.MoveMatchPlay("none", "carol"));
        Assert.True(s.MoveMatchPlay(key, "carol"));
        Assert.Equal(key, s.GetStatus(-1, "carol").MatchPlay.Key);
        Assert.True(s.ExistMatchPlay(key));

        // MovePlay indexes finished games, so index 0 fails until this game ends.
        Assert.False(s.MovePlay("carol", 0));
        // With no moves made, black alice is to move, so her resignation gives white bob the win.
        Assert.True(s.Giveup(key));
        Assert.True(s.MovePlay("carol", 0));
        Status st = s.GetStatus(-1, "carol");
        Assert.Null(st.MatchPlay.Key);
        Assert.Equal("白 bobの 中押し勝ち", st.Play.Message);
        // Once both players leave for the lobby, the game is removed.
        Assert.True(s.MoveMatchPlay(null, "alice"));
        Assert.True(s.MoveMatchPlay(null, "bob"));
        Assert.False(s.ExistMatchPlay(key));
        Assert.Equal(new System.Drawing.PointF(0.82f, 0.5f), s.GetPlayer("carol").PointF(0, 4));
    }

    [Fact]
    public void StudyBoardTakesMovesBackAndIsDroppedWhenLeft()
    {
        Server s = Go.NewServer();
        s.AddPlayer("alice");
        s.GetStatus(-1, "alice");
        // A temporary game with alice on both sides serves as a study board.
        MatchPlay mp = new MatchPlay(Go.Condition("alice", "alice", "alice", 9, 0, 0)) { IsTemp = true };
        s.AddMatchPlay(mp);
        Assert.True(s.MoveMatchPlay("alice-alice", "alice"));
        Assert.False(s.Back("alice-alice"));
        // Black (0,0), white (0,1), black (1,1), then white (1,0) captures the corner stone.
        Go.Put(s, "alice-alice", 0, 0, 0, 1, 1, 1, 1, 0);
        Play p = Go.Play(s, "alice");
        Assert.Equal(IgoState.Empty, p.Ban[0, 0]);
        // Back undoes the last move, putting the captured stone back and making white the side to
        // move.
        Assert.True(s.Back("alice-alice"));
        Assert.Equal(IgoState.Black, p.Ban[0, 0]);
        Assert.Equal(IgoState.Empty, p.Ban[1, 0]);
        Assert.Equal(MatchStatus.Player2, p.MatchStatus);
        // Temporary games are left out of the ID list, and leaving the board drops it.
        Assert.Empty(s.GetMatchPlayIDList());
        Assert.True(s.MoveMatchPlay(null, "alice"));
        Assert.False(s.ExistMatchPlay("alice-alice"));
    }

    [Fact]
    public void ChatGoesToOneRoomOrAllNewestFirstAndIsKept()
    {
        Server s = Go.NewServer();
        String key = Go.Start(s, 9, 0, 6.5);
        s.AddPlayer("carol");
        // "a" goes only to the game room, while "b", sent without a key, reaches alice's room as
        // well.
        s.AddChat(key, "a");
        s.AddChat("b");
        // A null key sends to the lobby where carol is; alice's room does not get these lines.
        for (Int32 i = 0; i < MatchPlay.ChatMax; i++) s.AddChat(null, "c" + i);
        Assert.Equal("b\r\na", s.GetStatus(-1, "alice").MatchPlay.Chat);
        String[] lines = s.GetStatus(-1, "carol").MatchPlay.Chat.Split(new[] { "\r\n" }, StringSplitOptions.None);
        // The lobby keeps only ChatMax lines, newest first, so older lines are pushed out; c59 on
        // top means ChatMax is 60.
        Assert.Equal(MatchPlay.ChatMax, lines.Length);
        Assert.Equal("c59", lines[0]);
        // A new Server instance sees the same chat.
        Assert.Equal("b\r\na", new Server().GetStatus(-1, "alice").MatchPlay.Chat);
    }
}
