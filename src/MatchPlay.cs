/*
 * Wraps one game for the client: a Play, a key naming it, and a chat log kept newest-first and
 * capped at ChatMax lines. For XML, the log round-trips through one HTML-encoded string that is
 * split back on newlines. The MatchCondition constructor builds the Play and forms the key from
 * both player names.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Xml.Serialization;

namespace KomiGo
{
    /// <summary>マッチのプレイ内容</summary>
    [Serializable()]
    public class MatchPlay
    {
        /// <summary>チャット最大行数</summary>
        public const Int32 ChatMax = 60;
        /// <summary>リストから自動的に開かれたか</summary>
        public Boolean IsTemp;
        /// <summary>対局のキー</summary>
        public String Key;
        /// <summary>対局の会話（時間逆順）</summary>
        internal LinkedList<String> _Chat;
        /// <summary>プレイの内容</summary>
        private Play _Play;

        public String Chat
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (String s in _Chat)
                {
                    if (sb.Length > 0) sb.Append("\r\n");
                    sb.Append(s);
                }
                return sb.ToString();
            }
        }
        [XmlElement("Chat")]
        public String ChatForSerialize
        {
            get
            {
                return HttpUtility.HtmlEncode(this.Chat);
            }
            set
            {
                // Lines are re-added in stored order, so the newest stays first. An empty value
                // leaves the log empty instead of holding one blank line.
                String[] slst = HttpUtility.HtmlDecode(value).Split('\n');
                _Chat.Clear();
                if (value.Length > 0) foreach (String s in slst) _Chat.AddLast(s);
            }
        }
        public void AddChat(String s)
        {
            // New lines go to the front. Once the count passes 60, the oldest lines at the end are
            // dropped.
            _Chat.AddFirst(s);
            while (_Chat.Count > ChatMax) _Chat.RemoveLast();
        }
        public Play Play
        {
            get { return _Play; }
            set { _Play = value; }
        }

        public MatchPlay()
        {
            IsTemp = false;
            Key = null;
            _Chat = new LinkedList<String>();
        }
        public MatchPlay(MatchCondition mc) : this()
        {
            // The second player is ResponsePlayer when the requester moves first, otherwise
            // RequestPlayer.
            _Play = new Play(mc.FirstPlayer, (mc.FirstPlayer == mc.RequestPlayer ? mc.ResponsePlayer : mc.RequestPlayer), mc.Handicap, mc.Komi, mc.Size );
            Key = _Play.FirstPlayer + "-" + _Play.SecondPlayer;
        }
    }
}
