/*
 * Exercises the game rules through Server and Play: captures and illegal moves, passing into
 * dead-stone marking, agreed scoring with territory, prisoners and komi, handicap placement,
 * resignation, SGF round trips, replay and cloning, and saving and reloading the server's state.
 * Moves are row, column pairs taken by the side to move, with black first unless handicap stones
 * are set.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using KomiGo;
using Xunit;

public class PlayTests
{
    [Fact]
    public void PutCapturesAndRefusesOccupiedOffBoardSuicideAndKo()
    {
        Server s = Go.NewServer();
        String key = Go.Start(s, 9, 0, 6.5);
        Play p = Go.Play(s, "alice");
        // 黒(1,0)(0,1)(2,1) 白(0,2)(2,2)(1,3)(1,1)、黒(1,2)で白(1,1)を取る
        Go.Put(s, key, 1, 0, 0, 2, 0, 1, 2, 2, 2, 1, 1, 3, 8, 8, 1, 1, 1, 2);
        Assert.Equal(IgoState.Empty, p.Ban[1, 1]);
        Assert.Equal(1, p.FirstAgehama);
        // White retaking at (1,1) would at once recapture the lone black stone at (1,2), so the ko
        // rule refuses it and no prisoner is added.
        Assert.False(s.Put(key, 1, 1));
        Assert.Equal(0, p.SecondAgehama);
        Assert.Equal(IgoState.Black, p.Ban[1, 2]);
        Assert.False(s.Put(key, 1, 2));
        // Row 9 is off a 9×9 board, whose indices run 0 to 8.
        Assert.False(s.Put(key, 9, 0));
        Assert.False(s.Put(key, 0, -1));
        // White and black play elsewhere, so white's turn comes back with the ko lifted.
        Go.Put(s, key, 7, 7, 8, 7);
        // (0,0) touches only the black stones at (1,0) and (0,1) and captures nothing, so it is
        // refused as suicide.
        Assert.False(s.Put(key, 0, 0));
        // Now (1,1) is legal: it takes the black stone at (1,2), whose last liberty it was.
        Go.Put(s, key, 1, 1);
        Assert.Equal(1, p.SecondAgehama);
        Assert.Equal(IgoState.Empty, p.Ban[1, 2]);
    }

    [Fact]
    public void OnePassLetsTheOtherMoveOnAndTwoEndPlay()
    {
        Server s = Go.NewServer();
        String key = Go.Start(s, 9, 0, 6.5);
        Play p = Go.Play(s, "alice");
        Assert.True(s.Pass(key));
        Go.Put(s, key, 4, 4, 4, 5);
        // After black's pass, white played (4,4) and black (4,5), so white is to move.
        Assert.Equal(MatchStatus.Player2, p.MatchStatus);
        // This is the game's second pass, with moves in between, and it ends play.
        Assert.True(s.Pass(key));
        Assert.Equal("自分の死に石を選択してください", p.Message);
        // Once play has ended, neither pass nor put is accepted.
        Assert.False(s.Pass(key));
        Assert.False(s.Put(key, 0, 0));
    }

    [Fact]
    public void DeadGroupTogglesAndAgreedScoreCountsTerritoryPrisonersAndKomi()
    {
        Server s = Go.NewServer();
        String key = Go.Start(s, 9, 0, 6.5);
        Play p = Go.Play(s, "alice");
        // Black (0,1), white (0,0), black (1,0) captures the corner stone for one black prisoner;
        // then white (4,4), black (7,7), white (4,5).
        Go.Put(s, key, 0, 1, 0, 0, 1, 0, 4, 4, 7, 7, 4, 5);
        s.Pass(key);
        s.Pass(key);
        Assert.False(s.MakeDead(key, 0, 0));
        // Marking one stone marks its whole group dead, and empty points bounded by black become
        // black territory.
        Assert.True(s.MakeDead(key, 4, 4));
        Assert.Equal(IgoState.DeadWhite, p.Ban[4, 4]);
        Assert.Equal(IgoState.DeadWhite, p.Ban[4, 5]);
        Assert.Equal(IgoState.Black, p.Ban[0, 1]);
        Assert.Equal(IgoState.PlaceBlack, p.Ban[0, 0]);
        Assert.Equal(IgoState.PlaceBlack, p.Ban[4, 6]);
        // Marking a stone of a dead group again restores the group and clears the territory marks.
        Assert.True(s.MakeDead(key, 4, 5));
        Assert.Equal(IgoState.White, p.Ban[4, 4]);
        Assert.Equal(IgoState.Empty, p.Ban[4, 6]);
        s.MakeDead(key, 4, 4);

        // Only the two players can agree; the first agreement moves the game to Ending and the
        // second settles it.
        Assert.False(s.Agree(key, "carol"));
        Assert.True(s.Agree(key, "alice"));
        Assert.Equal(MatchStatus.Ending, p.MatchStatus);
        Assert.True(s.Agree(key, "bob"));
        // 地 76、死に石 2×2、アゲハマ 1、コミ 6.5
        Assert.Equal("黒 aliceの 74目半勝ち", p.Message);
        Assert.Single(s.AllPlayList());
    }

    [Fact]
    public void EmptyBoardGoesToWhiteByKomi()
    {
        Server s = Go.NewServer();
        String key = Go.Start(s, 9, 0, 6.5);
        s.Pass(key);
        s.Pass(key);
        // With no stones, no empty point is marked as either side's territory.
        Assert.Equal(IgoState.Empty, Go.Play(s, "alice").Ban[0, 0]);
        s.Agree(key, "alice");
        s.Agree(key, "bob");
        // Both sides score zero, so komi alone decides it for white by 6.5.
        Assert.Equal("白 bobの 6目半勝ち", Go.Play(s, "alice").Message);
    }

    [Fact]
    public void HandicapStonesSitOnStarPointsAndWhiteMovesFirst()
    {
        // Each array holds the star-point lines of one board size; size is last line plus first
        // plus one, since the lines are symmetric: 6 + 2 + 1 = 9, 9 + 3 + 1 = 13, 15 + 3 + 1 = 19.
        Int32[][] lines = { new[] { 2, 4, 6 }, new[] { 3, 6, 9 }, new[] { 3, 9, 15 } };
        foreach (Int32[] l in lines)
        {
            // The arguments are the two players, handicap, komi and size; nine handicap stones
            // fill the 3×3 grid of star points, and white moves first.
            Play p = new Play("alice", "bob", 9, 0.5, l[2] + l[0] + 1);
            Assert.Equal(MatchStatus.Player2, p.MatchStatus);
            Int32 n = 0;
            foreach (IgoState st in p.Ban) if (st == IgoState.Black) n++;
            Assert.Equal(9, n);
            foreach (Int32 y in l)
                foreach (Int32 x in l)
                    Assert.Equal(IgoState.Black, p.Ban[y, x]);
        }
    }

    [Fact]
    public void ResignedHandicapGameIsRecordedAndReadBackFromSgf()
    {
        Server s = Go.NewServer();
        String key = Go.Start(s, 9, 2, 0.5);
        Play p = Go.Play(s, "alice");
        Assert.Equal("bobの番(1手目)", p.Message);
        Go.Put(s, key, 4, 4, 2, 2);
        // After two moves white is to move, so bob resigns and black alice wins; a second
        // resignation is refused.
        Assert.True(s.Giveup(key));
        Assert.False(s.Giveup(key));
        Assert.Equal(DateTime.Now.ToString("yy/MM/dd") + " alice-bob 黒 aliceの 中押し勝ち", s.AllPlayList()[0]);
        Assert.EndsWith("結果 黒 aliceの 中押し勝ち 2手", p.Info);
        Assert.Contains("  9路盤 : 1", s.Info);
        // SGF points are column letter then row letter from a, so the handicap stones sit at (2,6)
        // and (6,2), and RE[B+R] records a black win by resignation.
        Assert.Contains("KO[0.5]AB[gc][cg]RE[B+R]", p.SGF);
        // A Play built from the record and a final status rebuilds the result message, the move
        // list and the handicap; W[ee] is white's (4,4) and B[cc] black's (2,2).
        Play q = new Play { MatchStatus = MatchStatus.Player1Win, SGF = p.SGF };
        Assert.Equal("黒 aliceの 中押し勝ち", q.Message);
        Assert.Equal(new[] { "W[ee]", "B[cc]" }, q.Hand);
        Assert.Equal(2, q.Handicap);
    }

    [Fact]
    public void RecordReplaysToAMoveAndClonePlaysOnAlone()
    {
        // Black (0,0), white (0,1), black (5,5), white (1,0) captures the corner stone, giving
        // white one prisoner.
        Play p = new Play("alice", "bob", 0, 6.5, 9);
        Assert.True(p.Put(0, 0, true) && p.Put(0, 1, true) && p.Put(5, 5, true) && p.Put(1, 0, true));
        Play q = new Play { Size = 9, SGF = p.SGF };
        Assert.Equal("alice", q.FirstPlayer);
        Assert.Equal(6.5, q.Komi);
        // Asking for move 9 of a four-move record gives the final position.
        q.DoHand(9, true);
        Assert.Equal(IgoState.Empty, q.Ban[0, 0]);
        Assert.Equal(1, q.SecondAgehama);
        Assert.Equal(MatchStatus.Player1, q.MatchStatus);
        // Going to move 2 puts the captured stone back, and after two moves black is to move
        // again.
        q.DoHand(2, false);
        Assert.Equal(IgoState.Black, q.Ban[0, 0]);
        Assert.Equal(MatchStatus.Player1, q.MatchStatus);

        // The clone plays on alone: its move leaves q's board and q's four-move list untouched.
        Play c = (Play)q.Clone();
        Assert.True(c.Put(8, 8, true));
        Assert.Equal(IgoState.Empty, q.Ban[8, 8]);
        Assert.Equal(4, q.Hand.Count);
    }

    [Fact]
    public void SaveAndLoadKeepGamesButNotProposals()
    {
        CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        // The culture is restored in finally so that later tests run under the original one.
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        try
        {
            Server s = Go.NewServer();
            String key = Go.Start(s, 9, 0, 6.5);
            Go.Put(s, key, 2, 2);
            s.AddPlayer("carol");
            s.Propose(Go.Condition("carol", "alice", "", 9, 0, 6.5));
            String file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Saved.txt");
            // Data.txt is the server's save file; it is copied before Clear so the copy holds the
            // state with the move and carol's proposal.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data.txt"), file, true);
            s.Clear();
            Assert.Null(s.GetPlayer("alice"));
            // A missing file makes Load return false.
            Assert.False(s.Load("missing.txt"));
            Assert.True(s.Load(file));
            // Proposals are not restored, so carol's is gone after loading.
            Assert.False(s.ExistPropose("carol"));
            Play p = Go.Play(s, "alice");
            Assert.Equal(IgoState.Black, p.Ban[2, 2]);
            Assert.StartsWith(DateTime.Now.ToString("yy/MM/dd") + " alice-bob bobの番(2手目)", s.GetStatus(-1, "bob").MatchPlayList[0]);
            Go.Put(s, key, 3, 3);
            // A second Server instance sees the reloaded players.
            Assert.NotNull(new Server().GetPlayer("carol"));
        }
        finally
        {
            Thread.CurrentThread.CurrentCulture = culture;
        }
    }

    [Fact]
    public void FailedSaveIsLoggedInCodePage932()
    {
        Server s = Go.NewServer();
        String dir = AppDomain.CurrentDomain.BaseDirectory;
        File.Delete(Path.Combine(dir, "Data.txt"));
        // A directory named Data.txt makes writing the save file fail; it is removed in finally so
        // that later tests can save.
        Directory.CreateDirectory(Path.Combine(dir, "Data.txt"));
        try
        {
            Assert.False(s.Save());
        }
        finally
        {
            Directory.Delete(Path.Combine(dir, "Data.txt"));
        }
        // The failure is appended to log.txt, whose last line starts with today's date.
        String[] log = File.ReadAllLines(Path.Combine(dir, "log.txt"), Encoding.GetEncoding(932));
        Assert.StartsWith(DateTime.Now.ToString("yy/MM/dd"), log[log.Length - 1]);
    }
}
