/*
 * Bundles the server state for a client in one serializable object: a revision number, whether a
 * request is pending, the current Play and MatchPlay, the player list, the match list and the
 * pending requests.
 */
using System;
using System.Collections.Generic;

namespace KomiGo
{
    /// <summary>サーバーの現在の状態</summary>
    [Serializable()]
    public class Status
    {
        /// <summary>リビジョン番号</summary>
        public Int32 Revision;
        /// <summary>申し込みがあるか</summary>
        public Boolean ExistMC;
        /// <summary>プレイ</summary>
        public Play Play;
        /// <summary>マッチプレイ</summary>
        public MatchPlay MatchPlay;
        /// <summary>プレイヤー一覧</summary>
        public List<Player> PlayerList;
        /// <summary>マッチプレイの表示リスト</summary>
        public List<String> MatchPlayList;
        /// <summary>申し込みの一覧</summary>
        public List<MatchCondition> ProposeList;

        public Status()
        {
        }

        /// <summary>最初のステータス</summary>
        /// <param name="rev">revision</param>
        /// <param name="plst">PlayerList</param>
        /// <param name="mp">MatchPlay</param>
        /// <param name="ply">Play</param>
        public Status(Int32 rev, List<Player> plst, MatchPlay mp, Play ply)
        {
            Revision = rev;
            // This starting status marks no pending request and leaves both the match list and the
            // request list null.
            ExistMC = false;
            Play = ply;
            MatchPlay = mp;
            MatchPlayList = null;
            PlayerList = plst;
            ProposeList = null;
        }
    }
}
