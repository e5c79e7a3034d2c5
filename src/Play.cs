/*
 * Models one Go game: the board as an IgoState grid, the previous position for the ko test, the
 * move history, prisoners, pass and agreement flags, and a status saying whose turn it is or how
 * the game ended. Put places a stone, removes captured groups through PutCheck, CheckPickup and
 * IsEnclosed, refuses suicide and ko, and switches turns. CheckPlace marks territory, SetResult
 * scores it, and DoHand rebuilds the board by replaying Hand after SetHandicap. For XML, the
 * ignored fields travel inside the SGF, Params, StartTime and board-string properties, whose
 * setters read _MatchStatus and _Size.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.Text.RegularExpressions;

namespace KomiGo
{
    /// <summary>プレイ</summary>
    [Serializable()]
    public class Play : ICloneable
    {
        /// <summary>盤のサイズ</summary>
        private Int32 _Size;
        /// <summary>対局の状態</summary>
        private MatchStatus _MatchStatus;
        /// <summary>先手となるプレイヤーの名前</summary>
        [XmlIgnore]
        public String FirstPlayer;
        /// <summary>後手となるプレイヤーの名前</summary>
        [XmlIgnore]
        public String SecondPlayer;
        /// <summary>先手の当初のアゲハマ</summary>
        [XmlIgnore]
        public Int32 FirstAgehama;
        /// <summary>後手の当初のアゲハマ</summary>
        [XmlIgnore]
        public Int32 SecondAgehama;
        /// <summary>先手は着席しているか</summary>
        [XmlIgnore]
        public Boolean IsFirstLogin;
        /// <summary>後手は着席しているか</summary>
        [XmlIgnore]
        public Boolean IsSecondLogin;

        /// <summary>先手の手動で選択した（捨て）パス</summary>
        [XmlIgnore]
        public Boolean Player1Pass;
        /// <summary>後手の手動で選択した（捨て）パス</summary>
        [XmlIgnore]
        public Boolean Player2Pass;
        /// <summary>先手が選択した地</summary>
        [XmlIgnore]
        public Boolean Player1Agree;
        /// <summary>後手が選択した地</summary>
        [XmlIgnore]
        public Boolean Player2Agree;

        /// <summary>対局開始時刻</summary>
        internal DateTime _StartTime;
        /// <summary>置石の数</summary>
        [XmlIgnore]
        public Int32 Handicap;
        /// <summary>コミ（黒からのコミ＝白へのコミ）</summary>
        [XmlIgnore]
        public Double Komi;
        /// <summary>結果。1目以上＝黒の勝ち、0目＝持碁、-1目以下＝白の勝ち。中押しのときは無限。</summary>
        [XmlIgnore]
        public Double MatchCount;

        /// <summary>対局中のプレイヤーの行動の履歴</summary>
        [XmlIgnore]
        public List<String> Hand;
        /// <summary>碁盤周りの状態の配列</summary>
        [XmlIgnore]
        public IgoState[,] Ban;
        /// <summary>前局面のコピー。前局面が無かったり、やり直しの場合はnull。</summary>
        [XmlIgnore]
        public IgoState[,] Pre;

        public Int32 Size
        {
            get { return _Size; }
            set
            {
                _Size = value;
            }
        }
        public MatchStatus MatchStatus
        {
            get { return _MatchStatus; }
            set { _MatchStatus = value; }
        }


        public String StartTime
        {
            get { return _StartTime.ToString("yy/MM/dd HH:mm"); }
            // A string not matching yy/MM/dd HH:mm leaves _StartTime at DateTime.MinValue, since
            // TryParseExact writes its default on failure.
            set { DateTime.TryParseExact(value, "yy/MM/dd HH:mm", null, System.Globalization.DateTimeStyles.None, out _StartTime); }
        }

        public String Params
        {
            get {
                // For statuses ordered after Ending the six values are omitted, and the setter
                // resets them to zero and false instead of parsing.
                if (_MatchStatus > MatchStatus.Ending) return null;
                return String.Format("{0},{1},{2},{3},{4},{5}",
                    FirstAgehama, SecondAgehama, Player1Pass, Player2Pass, Player1Agree, Player2Agree);
            }
            set
            {
                if (_MatchStatus > MatchStatus.Ending)
                {
                    this.FirstAgehama = this.SecondAgehama = 0;
                    this.Player1Pass = this.Player2Pass = this.Player1Agree = this.Player2Agree = false;
                    return;
                }
                // Expects six comma-separated values in getter order, e.g.
                // 3,1,False,True,False,False. Any other count leaves every field unchanged, and a
                // single unparsable field becomes 0 or false.
                String[] s = value.Split(',');
                if (s.Length != 6) return;
                Int32.TryParse(s[0], out this.FirstAgehama);
                Int32.TryParse(s[1], out this.SecondAgehama);
                Boolean.TryParse(s[2], out this.Player1Pass);
                Boolean.TryParse(s[3], out this.Player2Pass);
                Boolean.TryParse(s[4], out this.Player1Agree);
                Boolean.TryParse(s[5], out this.Player2Agree);
            }
        }

        public String SGF
        {
            get
            {
                String extra = "";
                // An infinite MatchCount, as set by Giveup, is written as R. Otherwise the
                // absolute margin is used, so -2.5 gives 2.5 and the winner goes into B+ or W+.
                String margin = (Double.IsInfinity(this.MatchCount) ? "R" : Math.Abs(this.MatchCount).ToString()) + "]";
                if (this.Handicap > 0)
                {
                    List<Int32[]> lst = GetHandicapPos(this._Size, this.Handicap);
                    extra = "AB";
                    // Handicap points are written column letter first, then row, counting from a,
                    // the same order Put uses for Hand entries.
                    foreach (Int32[] xy in lst) extra += "[" + (Char)(xy[1] + 97) + (Char)(xy[0] + 97) + "]";
                }
                switch (this._MatchStatus)
                {
                    // Only Draw and the two win statuses add an RE property, so a game still in
                    // progress has none.
                    case MatchStatus.Draw: extra += "RE[0]"; break;
                    case MatchStatus.Player1Win: extra += "RE[B+" + margin; break;
                    case MatchStatus.Player2Win: extra += "RE[W+" + margin; break;
                }
                return String.Format(
                    "(;GM[1]FF[1]SZ[{0}]PB[{1}]PW[{2}]HA[{3}]KO[{4}]{5}DT[{6}];{7})",
                    this._Size, this.FirstPlayer, this.SecondPlayer, Handicap, Komi, extra, _StartTime.ToString("yyyy-MM-dd"), String.Join(";", Hand.ToArray()));
            }
            set
            {
                try
                {
                    // After the parentheses are trimmed, s[0] is the empty text before the first
                    // semicolon, s[1] the header, and every later piece one move.
                    String[] s = value.Trim('(', ')').Split(';');
                    // PB, PW, HA and KO must appear in that order, as the getter writes them. The
                    // pattern then skips any AB list and reads an optional RE[B+…] or RE[W+…].
                    // RE[0] from a draw does not match, so MatchCount stays 0.
                    Match m = Regex.Match(s[1],
                        @"PB\[([^\]]*)\]PW\[([^\]]*)\]HA\[([^\]]*)\]KO\[([^\]]*)\](?:AB(?:\[[^\]]*\])*)?(?:RE\[([BW])\+([^\]]*)\]|)");
                    FirstPlayer = m.Groups[1].Value;
                    SecondPlayer = m.Groups[2].Value;
                    Handicap = Int32.Parse(m.Groups[3].Value);
                    Komi = Math.Round(Double.Parse(m.Groups[4].Value), 1);
                    MatchCount = 0;
                    String winner = m.Groups[5].Value;
                    if (!String.IsNullOrEmpty(winner))
                    {
                        String margin = m.Groups[6].Value;
                        Double a = (margin == "R" ? Double.PositiveInfinity : Double.Parse(margin));
                        // Black margins are positive and White negative, e.g. W+2.5 gives -2.5 and
                        // B+R gives positive infinity.
                        MatchCount = Math.Round(a * (winner == "B" ? 1 : -1), 1);
                    }

                    Hand = new List<String>();
                    // Empty pieces, such as the one left after the header when no moves were
                    // recorded, are skipped.
                    for (Int32 i = 2; i < s.Length; i++)
                        if (s[i] != "") Hand.Add(s[i]);
                    // The status is not read from the SGF. For statuses after Ending, an empty
                    // board of _Size is created only when none exists, because BanForSerialize
                    // stores no board for them.
                    if (this._MatchStatus > MatchStatus.Ending && Ban == null)
                        this.Ban = new IgoState[_Size, _Size];
                }
                catch (Exception e)
                {
                    // A malformed header or number stops parsing here, and fields assigned before
                    // the failure keep their new values.
                    Console.WriteLine(e.Message);
                }
            }
        }

        [XmlElement("Ban")]
        public String BanForSerialize
        {
            get
            {
                // Boards past Ending are not serialized, and the setter then builds an empty board
                // of the current _Size.
                if (_MatchStatus> MatchStatus.Ending) return null;
                return Ban2string(Ban);
            }
            set
            {
                if (_MatchStatus > MatchStatus.Ending) 
                    Ban = new IgoState[_Size, _Size];
                else Ban = String2ban(value);
            }
        }
        [XmlElement("Pre")]
        public String PreForSerialize
        {
            get { return Ban2string(Pre); }
            set { Pre = String2ban(value); }
        }
        private String Ban2string(IgoState[,] ban)
        {
            if (ban == null) return null;
            StringBuilder sb = new StringBuilder();
            // Each row is preceded by a line break and each cell is written as its integer value,
            // which String2ban reads back one digit per cell.
            for (Int32 i = 0; i < _Size; i++)
            {
                sb.AppendLine();
                for (Int32 j = 0; j < _Size; j++)
                    sb.Append((Int32)ban[i,j]);
            }
            return sb.ToString();
        }
        private IgoState[,] String2ban(String s)
        {
            if (String.IsNullOrEmpty(s)) return null;
            // Splitting on whitespace leaves an empty first piece from the leading line break, so
            // the size is the piece count minus one. For example, two rows give three pieces and
            // size 2. This also overwrites _Size.
            String[] sa = s.Split();
            this._Size = sa.Length - 1;
            IgoState[,] ban = new IgoState[_Size,_Size];
            for (Int32 i = 0; i < _Size; i++)
                for (Int32 j = 0; j < _Size; j++)
                    ban[i, j] = (IgoState)(sa[i + 1][j] - '0');
            return ban;
        }

        public String CurrentPlayer
        {
            get
            {
                if (_MatchStatus == MatchStatus.Player1) return FirstPlayer;
                if (_MatchStatus == MatchStatus.Player2) return SecondPlayer;
                return null;
            }
        }
        public Boolean IsPlayer(String nam)
        {
            return nam == FirstPlayer || nam == SecondPlayer;
        }

        public String Message
        {
            get
            {
                String ret;
                switch (_MatchStatus)
                {
                    case MatchStatus.Player1:
                        // The move number shown is one more than the recorded moves, and a player
                        // who is not seated gets 退席中 appended.
                        ret = FirstPlayer + "の番(" + (Hand.Count + 1) + "手目)";
                        if (!IsFirstLogin) ret += " 退席中";
                        return ret;
                    case MatchStatus.Player2:
                        ret = SecondPlayer + "の番(" + (Hand.Count + 1) + "手目)";
                        if (!IsSecondLogin) ret += " 退席中";
                        return ret;

                    case MatchStatus.Ending: return "自分の死に石を選択してください";
                    case MatchStatus.Draw: return "持碁";
                    case MatchStatus.Player1Win: return "黒 " + FirstPlayer + "の " + Stones() + "勝ち";
                    case MatchStatus.Player2Win: return "白 " + SecondPlayer + "の " + Stones() + "勝ち";
                }
                // Statuses not listed above have no message and throw.
                throw new ApplicationException("Error Message");
            }
        }
        internal String Stones()
        {
            // Infinite margins come from Giveup and read 中押し. Otherwise 5.5 becomes 5.5目 then 5目半,
            // and 0.5 becomes 0目半, which is rewritten as 半目.
            if (Double.IsInfinity(this.MatchCount)) return "中押し";
            Double a = Math.Abs(this.MatchCount);
            String ret = (a + "目").Replace(".5目", "目半");
            if (ret == "0目半") ret = "半目";
            return ret;
        }

        /// <summary>文字列形式のタイトルを作成する</summary>
        /// <returns>タイトル文字列</returns>
        public String Title(String key)
        {
            // A null key falls back to the FirstPlayer-SecondPlayer form that MatchPlay also uses.
            if (key == null) key = FirstPlayer + "-" + SecondPlayer;
            return String.Format("{0} {1} {2}", _StartTime.ToString("yy/MM/dd"), key, Message);
        }
        /// <summary>文字列形式の情報を作成する</summary>
        /// <returns>情報文字列</returns>
        public String Info
        {
            get
            {
                return String.Format(
                    "日時 {0}\r\n対局者 {1}-{2}\r\nコミ {3} 置碁 {4}\r\n結果 {5} {6}",
                    _StartTime.ToString("yy/MM/dd HH:mm"), FirstPlayer, SecondPlayer, Komi, Handicap, Message, Hand.Count + "手"
                );
            }
        }

        public Play()
        {
        }

        public Play(String s1, String s2, Int32 ha, Double ko, Int32 size)
        {
            this._Size = size;
            this.FirstPlayer = s1;
            this.SecondPlayer = s2;
            this.Handicap = ha;
            this.Komi = ko;
            this.Hand = new List<String>();
            // The clock starts now, and SetHandicap then lays out the opening position and first
            // turn.
            this._StartTime = DateTime.Now;
            this.SetHandicap();
        }
        internal void SetHandicap()
        {
            // With handicap stones the second player, shown as White, moves first; otherwise
            // Player1 does.
            _MatchStatus = (Handicap == 0 ? MatchStatus.Player1 : MatchStatus.Player2);
            FirstAgehama = SecondAgehama = 0;
            Player1Pass = Player2Pass = Player1Agree = Player2Agree = false;

            Ban = new IgoState[_Size, _Size];
            List<Int32[]> lst = GetHandicapPos(_Size, Handicap);
            foreach (Int32[] p in lst)
                Ban[p[0], p[1]] = IgoState.Black;
            // Pre starts as a copy of the opening board, so IsKoh has a position to compare
            // against from the first move.
            Pre = (IgoState[,])Ban.Clone();
        }

        private static List<Int32[]> GetHandicapPos(Int32 sz, Int32 h)
        {
            List<Int32[]> ret = new List<Int32[]>();
            // For a 19 board, edge=3 and gap=6, giving lines 3, 9 and 15. For a 9 board, the lines
            // are 2, 4 and 6.
            Int32 edge = Math.Min(sz / 4, 3), gap = (sz - 1) / 2 - edge;
            // Each test adds points once h passes its threshold, so a larger count keeps every
            // point of a smaller one except the centre, which only 5, 7 and 9 get. For example, h
            // = 4 on a 19 board gives (3,3), (15,15), (3,15) and (15,3).
            if (h == 5 || h == 7 || h == 9) ret.Add(new Int32[] { edge + gap, edge + gap });
            if (h > 7) { ret.Add(new Int32[] { edge + gap, edge }); ret.Add(new Int32[] { edge + gap, edge + gap * 2 }); }
            if (h > 5) { ret.Add(new Int32[] { edge, edge + gap }); ret.Add(new Int32[] { edge + gap * 2, edge + gap }); }
            if (h > 3) ret.Add(new Int32[] { edge, edge });
            if (h > 2) ret.Add(new Int32[] { edge + gap * 2, edge + gap * 2 });
            if (h > 0)
            {
                ret.Add(new Int32[] { edge, edge + gap * 2 });
                ret.Add(new Int32[] { edge + gap * 2, edge });
            }
            return ret;
        }

        internal void Giveup(Boolean bFirst)
        {
            // Resignation by the first player scores negative infinity, so SetResult gives
            // Player2Win. Resignation by the second player gives Player1Win.
            this.MatchCount = bFirst? Double.NegativeInfinity: Double.PositiveInfinity;
            SetResult(false);
        }

        internal void SetResult(Boolean bCalc)
        {
            // With Pre cleared, PreForSerialize writes no previous board for the finished game.
            Pre = null;
            if (bCalc)
            {
                Int32 y, x;
                // 地を数える
                Int32 a = 0;
                // Territory marks count one point and dead stones two: positive for Black
                // territory and dead White stones, negative for the reverse.
                for (y = 0; y < _Size; y++)
                    for (x = 0; x < _Size; x++)
                    {
                        switch (Ban[y, x])
                        {
                            // continue skips the reset below, so dead-stone marks stay on the
                            // board and only territory marks return to Empty.
                            case IgoState.DeadBlack: a -= 2; continue;
                            case IgoState.DeadWhite: a += 2; continue;
                            case IgoState.PlaceBlack: a++; break;
                            case IgoState.PlaceWhite: a--; break;
                            default: continue;
                        }
                        // 地を空点に戻す（次回のために）
                        Ban[y, x] = IgoState.Empty;
                    }
                // E.g. a = 10, Komi 6.5, prisoners 3 and 1 gives 10 - 6.5 + 3 - 1 = 5.5, a Black
                // win. A margin of exactly zero is a draw.
                this.MatchCount = a - Komi + FirstAgehama - SecondAgehama;
            }
            this._MatchStatus = (MatchCount == 0) ? MatchStatus.Draw : (MatchCount > 0) ? MatchStatus.Player1Win : MatchStatus.Player2Win;
        }

        public Boolean Put(Int32 y, Int32 x, Boolean bAddHand)
        {
            // No stone can be placed once the status reaches Ending or any later value.
            if (_MatchStatus >= MatchStatus.Ending) return false;
            Int32 bsz = Ban.GetLength(0);
            if (x < 0 || x >= bsz || y < 0 || y >= bsz) return false;
            if (Ban[y, x] != IgoState.Empty) return false;  // 着手禁止点

            // bb is the position before this move. It becomes Pre on success and is restored whole
            // if the move turns out to be ko.
            IgoState[,] bb = (IgoState[,])Ban.Clone();
            // The placed state is Black offset by the numeric status value, so this depends on
            // MatchStatus and IgoState staying aligned.
            IgoState st = IgoState.Black + (Int32)_MatchStatus;
            Ban[y, x] = st;
            // The move is refused as suicide only when a trial PutCheck captures nothing and the
            // new stone's own group has no liberty.
            if (!PutCheck(y, x, true) && IsEnclosed(y, x, Ban[y, x], new bool[bsz, bsz]))
            {
                Ban[y, x] = IgoState.Empty;   // 自殺手
                return false;
            }
            // Prisoner counts are saved because the real capture below changes them, and a ko
            // rejection must undo that.
            Int32 fa = FirstAgehama, sa = SecondAgehama;
            PutCheck(y, x, false);
            // If the result repeats the previous position, it is a ko recapture. The whole board,
            // captures and prisoners included, is restored.
            if (IsKoh()) { Ban = bb; FirstAgehama = fa; SecondAgehama = sa; return false; }

            Pre = bb;
            if (bAddHand)
                Hand.Add((_MatchStatus == MatchStatus.Player1 ? "B[" : "W[") + (Char)(x + 97) + (Char)(y + 97) + "]");

            // 次の手番
            if (_MatchStatus == MatchStatus.Player1)
            {
                // The turn passes only if the opponent has not passed; otherwise the same player
                // keeps moving.
                if (!Player2Pass) _MatchStatus = MatchStatus.Player2;
            }
            else
            {
                if (!Player1Pass) _MatchStatus = MatchStatus.Player1;
            }

            return true;
        }
        /// <summary>劫破りは前局面と同じ局面になるので</summary>
        /// <returns>前局面と同じか</returns>
        private Boolean IsKoh()
        {
            // Without a previous position, no move counts as ko.
            if (Pre == null) return false;
            for (Int32 y = 0; y < _Size; y++)
                for (Int32 x = 0; x < _Size; x++)
                    if (Ban[y, x] != Pre[y, x]) return false;
            return true;
        }
        private Boolean PutCheck(Int32 y, Int32 x, Boolean bTemp)
        {
            // The neighbour state to test is derived from the placed stone's value, and
            // CheckPickup then looks at groups of that state around the new stone.
            IgoState st = (IgoState)(11 - (Int32)Ban[y, x]);
            // The non-short-circuit | makes all four neighbour checks run, so every adjacent group
            // without liberties is removed, not just the first.
            return CheckPickup(y - 1, x, st, bTemp) | CheckPickup(y + 1, x, st, bTemp)
                | CheckPickup(y, x - 1, st, bTemp) | CheckPickup(y, x + 1, st, bTemp);
        }
        private Boolean CheckPickup(Int32 y, Int32 x, IgoState st, Boolean bTemp)
        {
            Int32 bsz = Ban.GetLength(0);
            // Off-board points and points not holding st capture nothing.
            if (x < 0 || x >= bsz || y < 0 || y >= bsz || Ban[y, x] != st) return false;
            // done collects the group's stones during the search. When the group is enclosed and
            // this is not a trial, exactly those points are emptied.
            Boolean[,] done = new Boolean[bsz, bsz];
            Boolean ret = IsEnclosed(y, x, st, done);
            if (ret && !bTemp)
            {
                for (Int32 i = 0; i < bsz; i++)
                    for (Int32 j = 0; j < bsz; j++)
                        if (done[i, j])
                        {
                            Ban[i, j] = IgoState.Empty;
                            // Each removed stone adds a prisoner to the player on move:
                            // FirstAgehama while Player1 moves, otherwise SecondAgehama.
                            if (_MatchStatus == MatchStatus.Player1) FirstAgehama++; else SecondAgehama++;
                        }
            }
            return ret;
        }
        private Boolean IsEnclosed(Int32 y, Int32 x, IgoState st, Boolean[,] done)
        {
            // A point already visited returns true, so the flood fill neither loops nor revisits.
            // The liberty decision is made where the point was first reached.
            if (done[y, x]) return true;
            if (Ban[y, x] != st) return false;
            done[y, x] = true;  // check済み（再帰呼び出しで不要に戻らない
            Int32 bsz = Ban.GetLength(0);
            for (Int32 k = 0; k < 4; k++)
            {
                // For k = 0..3 the offsets are up, down, left and right, e.g. k = 0 gives ay = y -
                // 1 and k = 2 gives ax = x - 1.
                Int32 ax = x + (k < 2 ? 0 : k * 2 - 5);
                Int32 ay = y + (k > 1 ? 0 : k * 2 - 1);
                if (ax < 0 || ax >= bsz || ay < 0 || ay >= bsz) continue;   // 枠の外
                // A non-empty neighbour of another state, or of the same state whose group is
                // itself enclosed, counts as a wall. An empty neighbour is a liberty and ends the
                // search with false.
                if (Ban[ay, ax] != IgoState.Empty && (Ban[ay, ax] != st || IsEnclosed(ay, ax, st, done)))
                    continue;   // 包囲しているか
                return false;
            }
            return true;
        }

        /// <summary>各空点に対して、両方、黒のみ、白のみが隣接しているかを判定して、
        /// IgoState.Emptyを相手の地とみなせる状態にする</summary>
        internal void CheckPlace()
        {
            Int32[,] b = new Int32[_Size, _Size];
            for (Int32 y = 0; y < _Size; y++)
                for (Int32 x = 0; x < _Size; x++)
                    b[y, x] = (Ban[y,x]==IgoState.Black? 18: Ban[y,x]==IgoState.White? 17: 0);
            Boolean bLoop = true;
            while (bLoop)
            {
                bLoop = false;
                for (Int32 y = 0; y < _Size; y++)
                    for (Int32 x = 0; x < _Size; x++)
                    {
                        // Each point with colour bits pushes them, shifted left by two, into its
                        // four neighbours.
                        Int32 a2 = ((b[y, x] & 3) * 4);    // 相手色
                        if (a2 > 0)
                        {   // 相手色のところに対して行う
                            if (y > 0) b[y - 1, x] |= a2;
                            if (y < _Size - 1) b[y + 1, x] |= a2;
                            if (x > 0) b[y, x - 1] |= a2;
                            if (x < _Size - 1) b[y, x + 1] |= a2;
                        }
                    }
                for (Int32 y = 0; y < _Size; y++)
                    for (Int32 x = 0; x < _Size; x++)
                    {
                        Int32 a = b[y, x];
                        if (a > 0 && (a & 16)==0)
                        {   // 空点のところに対して行う
                            // Empty points fold received bits into their colour bits, e.g. 8
                            // becomes 2 and 12 becomes 3. The loop repeats while any empty point
                            // gains a colour, so colours spread across connected empty regions.
                            b[y, x] = (a & 3) | (a / 4);    // 隣接結果を1つにまとめる
                            if (b[y, x] != (a & 3)) bLoop = true;
                        }
                    }
            }
            for (Int32 y = 0; y < _Size; y++)
                for (Int32 x = 0; x < _Size; x++)
                    if (Ban[y, x] < IgoState.DeadBlack) Ban[y, x] = (IgoState)((3 - b[y, x]) % 3);  // 数値をIgoStateに当てはめる
        }

        internal Int32[,] GetIntArray()
        {
            // Uses Size for both dimensions, so it expects Ban to be Size by Size.
            Int32[,] ret = new Int32[Size, Size];
            for (Int32 i = 0; i < Size; i++)
                for (Int32 j = 0; j < Size; j++)
                    ret[i, j] = (Int32)Ban[i, j];
            return ret;
        }

        /// <summary>先頭からpos手目まで打って返す</summary>
        /// <param name="pos">先頭からpos手目まで</param>
        public void DoHand(Int32 pos, Boolean bSetMatchStatus)
        {
            // The current status is saved because the loop and Put overwrite it. It is put back
            // unless bSetMatchStatus asks to keep the replayed one.
            MatchStatus ms = this.MatchStatus;
            this.SetHandicap();
            // pos is clamped to the last move, and a negative pos replays nothing, leaving the
            // opening position.
            pos = Math.Min(pos, this.Hand.Count - 1);
            for (Int32 i = 0; i <= pos; i++)
            {
                String s = this.Hand[i];
                // Letters are read in the order Put writes them, and an entry whose letters fall
                // outside the board is refused by Put's bounds check.
                Int32 x = s[2] - 'a', y = s[3] - 'a';
                // Each move's colour sets the status, so Put places the recorded stone regardless
                // of whose turn the pass rules would give.
                if (s[0] == 'B') this.MatchStatus = MatchStatus.Player1; else this.MatchStatus = MatchStatus.Player2;
                this.Put(y, x, false);
            }
            if (!bSetMatchStatus) this.MatchStatus = ms;
        }

        public Object Clone()
        {
            // MemberwiseClone shares references, so Hand, Ban and Pre are copied to let the clone
            // be played on without changing this game.
            Play ret = (Play)this.MemberwiseClone();
            ret.Hand = new List<String>(this.Hand);
            if (Ban != null) ret.Ban= (IgoState[,])this.Ban.Clone();
            if (Pre != null) ret.Pre = (IgoState[,])this.Pre.Clone();
            return ret;
        }
    }
}
