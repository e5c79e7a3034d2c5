/*
 * Holds the terms of a game request (requester, responder, first mover, handicap, board size,
 * komi) and renders them as a multi-line Japanese notice through Message.
 */
using System;
using System.Text;

namespace KomiGo
{
    /// <summary>対局の申込み時の条件</summary>
    [Serializable()]
    public class MatchCondition
    {
        /// <summary>申し込み者</summary>
        public String RequestPlayer;
        /// <summary>被申し込み者</summary>
        public String ResponsePlayer;
        /// <summary>先手番プレイヤー</summary>
        public String FirstPlayer;
        /// <summary>置石</summary>
        public Int32 Handicap;
        /// <summary>盤面の大きさ</summary>
        public Int32 Size;
        /// <summary>コミ</summary>
        public Double Komi;

        public String Message
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                // An empty FirstPlayer is shown as ニギリ. Komi 6.5 becomes 6.5目 and then 6目半. A zero
                // komi or handicap shows なし.
                sb.AppendFormat("{0}さんからの対局の申込みです\r\n", RequestPlayer);
                sb.AppendFormat(" 盤面：{0}×{0}\r\n", Size);
                sb.AppendFormat(" 先手：{0}\r\n", (FirstPlayer == "" ? "ニギリ" : FirstPlayer));
                sb.AppendFormat(" コミ：{0}\r\n", (Komi == 0 ? "なし" : (Komi + "目").Replace(".5目", "目半")));
                sb.AppendFormat(" 置石：{0}\r\n", (Handicap == 0 ? "なし" : Handicap + "石"));
                return sb.ToString();
            }
        }

        public MatchCondition()
        {
        }
    }
}
