/*
 * Sets up games for the tests by driving a Server through its public calls. A server is cleared
 * first, alice and bob log in, and alice proposes with herself as first player and accepts. Moves
 * are then fed as row, column pairs that must each succeed, and the board a player sees is read
 * back from a full status poll.
 */
using System;
using KomiGo;
using Xunit;

/// <summary>テストで使う対局の準備</summary>
static class Go
{
    /// <summary>状態を消した新しいServer</summary>
    public static Server NewServer()
    {
        Server s = new Server();
        // Clear is needed because a new Server still sees state left by earlier instances, as the
        // chat and save tests show.
        s.Clear();
        return s;
    }

    /// <summary>申込み条件</summary>
    public static MatchCondition Condition(String request, String response, String first, Int32 size, Int32 handicap, Double komi)
    {
        return new MatchCondition { RequestPlayer = request, ResponsePlayer = response, FirstPlayer = first, Size = size, Handicap = handicap, Komi = komi };
    }

    /// <summary>aliceを先手、bobを後手とする対局を申込み、受けて、キーを返す</summary>
    public static String Start(Server s, Int32 size, Int32 handicap, Double komi)
    {
        s.AddPlayer("alice");
        s.AddPlayer("bob");
        s.GetStatus(-1, "alice");
        Assert.True(s.Propose(Condition("alice", "bob", "alice", size, handicap, komi)));
        Assert.True(s.AcceptPropose("alice"));
        // The key is the first player's name, a hyphen and the second player's name.
        return "alice-bob";
    }

    /// <summary>y, xの組を順に打つ</summary>
    public static void Put(Server s, String key, params Int32[] yx)
    {
        for (Int32 i = 0; i < yx.Length; i += 2) Assert.True(s.Put(key, yx[i], yx[i + 1]), "put " + yx[i] + "," + yx[i + 1]);
    }

    /// <summary>対局中の盤面</summary>
    public static Play Play(Server s, String nam)
    {
        return s.GetStatus(-1, nam).MatchPlay.Play;
    }
}
