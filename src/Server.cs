/*
 * Runs a shared Go game server. Every caller works on one Data object under a single lock. Each
 * change bumps a revision counter and saves Data with the new number. Clients poll GetStatus with
 * the last revision they saw, and the poll also keeps their player entry alive. Lobby calls
 * (AddPlayer, Propose, AcceptPropose) create players and matches. Game calls (Put, Pass, MakeDead,
 * Agree, Giveup) drive a match to a result. Finished non-temporary games are kept in the archived
 * play list. Players that stop polling are removed, and then matches nobody is viewing are pruned.
 */
using System;
using System.Collections.Generic;

namespace KomiGo
{
    /// <summary>
    /// Passed to clients by reference, so every client call runs on this one instance. All public
    /// mutators take sync; the internal helpers expect the caller to hold it already.
    /// </summary>
    [Serializable]
	public class Server : MarshalByRefObject {
		/// <summary>
		/// Current state: players, live matches, pending proposals and archived plays. It is
		/// replaced whole by Clear.
		/// </summary>
		internal Data Data;
		/// <summary>
		/// Raised before each save, so a client holding an older number knows to refetch. Load
		/// resets it to 0.
		/// </summary>
		int _Revision;
		public int Revision { get { return _Revision; } }
        public string Info { get { lock(sync) { return Data.Info; } } }
        public Random Random=new Random();
        /// <summary>
        /// Points to the most recently constructed instance.
        /// </summary>
        public static Server ServerForDebug;
		/// <summary>
		/// Monitor locks are reentrant, so methods such as GetStatus and DelPlayer can call other
		/// locked methods (AddMatchPlay, DelPlayer) while holding it.
		/// </summary>
		object sync=new Object();

        #region MainManip
		/// <summary>
		/// Creates empty data, then calls Load(null), which resets the revision and recomputes
		/// login flags for whatever Data.Load produces.
		/// </summary>
		public Server(){
            lock(sync){
                Data=new Data();
                Load(null);
                ServerForDebug = this;
            }
        }
        /// <summary>公開したServerをリースの期限で破棄させない</summary>
        public override object InitializeLifetimeService(){ return null; }
		/// <summary>
		/// Resets to empty data, then saves it as revision 1.
		/// </summary>
		public void Clear(){ lock(sync){
			Data=new Data();
			_Revision=0;
			Data.Save(++_Revision);
        } }
        /// <summary>
        /// Adds a default match. GetStatus uses this to guarantee at least one match exists.
        /// </summary>
        public void AddMatchPlay(){ lock(sync){
			MatchPlay mp=new MatchPlay();
			Data.MatchPlays.Add(mp);
			Data.Save(++_Revision);
		} }
		/// <summary>
		/// Sets the login flags from the current player list before the match becomes visible.
		/// </summary>
		public void AddMatchPlay(MatchPlay mp){ lock(sync){
            SetLogin(mp);
            Data.MatchPlays.Add(mp);
			Data.Save(++_Revision);
		} }
        /// <summary>
        /// Returns, for each non-temporary match, the PlayerList indexes of its first and second
        /// player. Matches with either player not logged in are skipped. If names repeat, the later
        /// index wins.
        /// </summary>
        public List<int[]> GetMatchPlayIDList(){ lock(sync){
			List<int[]> rt=new List<int[]>();
            Dictionary<string, int> nam2id=new Dictionary<string,int>();
            for(int i=0; i<Data.PlayerList.Count; i++)
                nam2id[Data.PlayerList[i].Name] = i;
            foreach(MatchPlay mp in Data.MatchPlays){
                if(mp.Play==null||mp.IsTemp) continue;
                int id1,id2;
                if(!nam2id.TryGetValue(mp.Play.FirstPlayer,out id1)||
                    !nam2id.TryGetValue(mp.Play.SecondPlayer,out id2)) continue;
                rt.Add(new int[]{id1,id2});
            }
            return rt;
        } }
        public List<Player> GetPlayerList(){
            lock(sync){ return Data.PlayerList; }
        }
        public Player GetPlayer(string nam){ lock(sync){
            return Player(nam);
        } }
        /// <summary>
        /// Linear search by name; returns the first match or null. Callers must hold sync.
        /// </summary>
        internal Player Player(string nam){
			foreach(Player p in Data.PlayerList)
				if(p.Name==nam) return p;
            return null;
        }
        /// <summary>
        /// Returns the first match whose Key equals key. A null key finds a match whose Key is
        /// null.
        /// </summary>
        internal MatchPlay GetMatchPlay(string key){
			foreach(MatchPlay mpb in Data.MatchPlays)
				if(mpb.Key==key) return mpb;
			return null;
        }
        /// <summary>
        /// Temporary matches count both sides as logged in. Other matches mark a side only if a
        /// player with that name is in PlayerList.
        /// </summary>
        internal void SetLogin(MatchPlay mp){
            Play y=mp.Play;
            y.IsFirstLogin=y.IsSecondLogin=mp.IsTemp;
            if(mp.IsTemp) return;
            foreach(Player x in Data.PlayerList){
                if(x.Name==y.FirstPlayer) y.IsFirstLogin=true;
                if(x.Name==y.SecondPlayer) y.IsSecondLogin=true;
            }
        }
        #region Get
        /// <summary>
        /// Stamps the caller's access time before the revision check, so even an up-to-date poll
        /// keeps the player from being pruned by CheckPlayer. Returns null for an unknown player,
        /// for an unchanged revision, or when no match can be shown.
        /// </summary>
        public Status GetStatus(int rev, string nam){ lock(sync){
            Player ply=Player(nam);
            if(ply==null) return null;
            ply.Access=DateTime.Now;
            if(rev==_Revision) return null;
            if(Data.MatchPlays.Count==0) AddMatchPlay();
            MatchPlay mpb=GetMatchPlay(ply.CurrentKey);
            // A stale key (its match was removed) is cleared, and the lookup falls back to a match
            // whose Key is null.
            if(mpb==null){
                ply.CurrentKey=null;
                mpb=GetMatchPlay(ply.CurrentKey);
            }
            if(mpb==null) return null;
            // A CurrentPlayID of -1 means the player is viewing a live match rather than an
            // archived play.
            Status r=new Status(_Revision, Data.PlayerList,mpb,
                ply.CurrentPlayID<0?null:Data.PlayList[ply.CurrentPlayID]);
			foreach(MatchPlay m in Data.MatchPlays){
                if(m.Play==null) continue;
                // The list stays null when no match has a Play, and ProposeList stays null when
                // nothing is addressed to this player.
                if(r.MatchPlayList==null) r.MatchPlayList=new List<string>();
				r.MatchPlayList.Add(m.Play.Title(m.Key));
            }
			// ExistMC reports that this player has an outgoing proposal. ProposeList collects
			// proposals where this player is the responder.
			foreach(MatchCondition mc in Data.ProposeList){
                if(mc.RequestPlayer==nam) r.ExistMC=true;
                if(mc.ResponsePlayer!=nam) continue;
                if(r.ProposeList==null) r.ProposeList=new List<MatchCondition>();
                r.ProposeList.Add(mc);
            }
            return r;
        } }
        public void AddChat(string key, string s){ lock(sync){
            MatchPlay mp=GetMatchPlay(key);
            if(mp==null) return;
            mp.AddChat(s);
            Data.Save(++_Revision);
        } }
        /// <summary>
        /// Broadcasts the message to every match, then saves once.
        /// </summary>
        public void AddChat(string s){ lock(sync){
            foreach(MatchPlay mp in Data.MatchPlays) mp.AddChat(s);
            Data.Save(++_Revision);
        } }
        #endregion
        #region Manip
        /// <summary>
        /// Removes every player whose last access is more than 3 seconds old. It iterates backwards
        /// because DelPlayer removes from the same list.
        /// </summary>
        internal void CheckPlayer(){
            for(int i=Data.PlayerList.Count-1;i>=0;i--){
                Player ply=Data.PlayerList[i];
                TimeSpan s=DateTime.Now-ply.Access;
                if(s.TotalSeconds>3) DelPlayer(ply.Name);
            }
        }
        /// <summary>
        /// Index 0 is never considered for removal. Any other match is removed if no player's
        /// CurrentKey points to it and it is either temporary or has a final status (Draw,
        /// Player1Win or Player2Win).
        /// </summary>
        internal void CheckMatchPlay(){
            Dictionary<string,int> dic=new Dictionary<string,int>();
            // Keys map to indexes so inUse can be marked per position. A repeated key maps to its
            // highest index.
            for(int j=1;j<Data.MatchPlays.Count;j++)
                dic[Data.MatchPlays[j].Key]=j;
            bool[] inUse=new bool[Data.MatchPlays.Count];
            foreach(Player ply in Data.PlayerList){
                int j;
                if(ply.CurrentKey!=null&&dic.TryGetValue(ply.CurrentKey,out j))
                    inUse[j]=true;
            }
            for(int j=Data.MatchPlays.Count-1;j>=1;j--){
                MatchPlay mp=Data.MatchPlays[j];
                if(!inUse[j] && (mp.Play.MatchStatus>MatchStatus.Ending || mp.IsTemp))
                    Data.MatchPlays.RemoveAt(j);
            }
        }
        /// <summary>
        /// Names containing whitespace or any listed punctuation are refused before locking. Stale
        /// players are pruned first, so a name freed by a timeout can be reused immediately.
        /// </summary>
        public bool AddPlayer(string nam){
			if(nam.IndexOfAny("\t\r\n [](){}<>+-/*:;\"'!#$%&|@`.,?".ToCharArray())>=0)
				return false;
            lock(sync){
				CheckPlayer();
				foreach(Player ply in Data.PlayerList)
					if(ply.Name==nam) return false;
                Player p=new Player(nam);
                string key=null;
                foreach(MatchPlay mp in Data.MatchPlays){
                    if(mp.Play==null || mp.IsTemp) continue;
                    if(mp.Play.FirstPlayer==p.Name) mp.Play.IsFirstLogin=true;
                    else if(mp.Play.SecondPlayer==p.Name) mp.Play.IsSecondLogin=true;
                    else continue;
                    // Key becomes the first matching game's key; a second match turns it into "".
                    // For example, a name seated in one game rejoins that game, but one seated in
                    // two games starts with no current match.
                    key=key==null?mp.Key:"";
                }
                p.CurrentKey=key==""?null:key;
                Data.PlayerList.Add(p);
                Data.Save(++_Revision);
                Console.WriteLine("  {0} + {1}",DateTime.Now.ToShortTimeString(), nam);
            }
            return true;
        }
        /// <summary>
        /// Returns false without saving when the name is absent. Otherwise it drops the player,
        /// every proposal they sent or received, and their login flags, then prunes matches.
        /// </summary>
        public bool DelPlayer(string nam){
            bool rt=false; lock(sync){
                for(int i=0;i<Data.PlayerList.Count;i++){
                    Player ply=Data.PlayerList[i];
                    if(ply.Name!=nam) continue;
					rt=true;
                    Data.PlayerList.RemoveAt(i);
                    break;
                }
                if(!rt) return false;
                for(int i=Data.ProposeList.Count-1;i>=0;i--){
                    MatchCondition mc=Data.ProposeList[i];
                    if(mc.RequestPlayer==nam || mc.ResponsePlayer==nam)
                        Data.ProposeList.RemoveAt(i);
                }
                foreach(MatchPlay mp in Data.MatchPlays){
                    if(mp.Play==null || mp.IsTemp) continue;
                    if(mp.Play.FirstPlayer==nam) mp.Play.IsFirstLogin=false;
                    else if(mp.Play.SecondPlayer==nam) mp.Play.IsSecondLogin=false;
                }
                // Runs after the player is gone, so a match only they were viewing can now be
                // removed.
                CheckMatchPlay();
                Data.Save(++_Revision);
                Console.WriteLine("  {0} - {1}",DateTime.Now.ToShortTimeString(), nam);
            } return rt;
        }
        public bool MoveMatchPlay(string key, string nam){ lock(sync){
            Player ply=Player(nam);
            if(ply==null) return false;
            MatchPlay mpb=GetMatchPlay(key);
            if(mpb==null) return false;
            ply.CurrentKey=mpb.Key;
            // -1 switches the player from an archived play back to live-match viewing. MovePlay
            // does the reverse by clearing CurrentKey.
            ply.CurrentPlayID=-1;
            CheckMatchPlay();
            Data.Save(++_Revision);
        } return true; }
        public bool MovePlay(string nam, int i){ lock(sync){
            if(i<0 || i>=Data.PlayList.Count) return false;
            Player ply=Player(nam);
            if(ply==null) return false;
            ply.CurrentKey=null;
            ply.CurrentPlayID=i;
            CheckMatchPlay();
            Data.Save(++_Revision);
        } return true; }
        public bool ExistMatchPlay(string key){lock(sync){
			foreach(MatchPlay mpb in Data.MatchPlays)
				if(mpb.Key==key) return true;
        } return false; }
        #endregion
        #region File
        public bool Save(){ lock(sync){
            return Data.Save(_Revision);
        } }
        /// <summary>
        /// The revision restarts at 0, so clients polling with an older number will still see a
        /// difference only once it changes. Login flags are recomputed because they depend on the
        /// current player list.
        /// </summary>
        public bool Load(string fnam){ lock(sync){
            _Revision=0; bool rt=Data.Load(fnam);
            foreach(MatchPlay mpb in Data.MatchPlays)
                if(mpb.Play!=null) SetLogin(mpb);
            return rt;
        } }
        public List<string> AllPlayList(){ List<string> rt=new List<string>();
            lock(sync){ foreach(Play x in Data.PlayList) rt.Add(x.Title(null));
        } return rt; }
        #endregion
        /// <summary>
        /// Lists players not assigned to a match (CurrentKey null), excluding the caller.
        /// </summary>
        public List<string> GetWatcher(string nam){ List<string> rt=new List<string>();
            lock(sync){ foreach(Player x in Data.PlayerList)
                if(x.CurrentKey==null && x.Name!=nam) rt.Add(x.Name);
        } return rt; }
        #endregion

        #region Matching
        /// <summary>
        /// Allows at most one outstanding proposal per requester; a second one is refused.
        /// </summary>
        public bool Propose(MatchCondition mcd){ lock(sync){
            foreach(MatchCondition m in Data.ProposeList)
                if(m.RequestPlayer==mcd.RequestPlayer) return false;
            Data.ProposeList.Add(mcd);
            Data.Save(++_Revision);
        } return true; }
        public bool ExistPropose(string nam){ lock(sync){
            foreach(MatchCondition m in Data.ProposeList)
                if(m.RequestPlayer==nam) return true;
        } return false; }
        public bool CancelPropose(string nam){ lock(sync){
            for(int i=0; i<Data.ProposeList.Count; i++){
                MatchCondition m=Data.ProposeList[i];
                if(m.RequestPlayer!=nam) continue;
                Data.ProposeList.RemoveAt(i);
                Data.Save(++_Revision);
                return true;
            }
        } return false; }
        /// <summary>
        /// Looks the proposal up by its requester name, not by its responder.
        /// </summary>
        public bool AcceptPropose(string nam){ lock(sync){
            for(int i=0; i<Data.ProposeList.Count; i++){
                MatchCondition m=Data.ProposeList[i];
                if(m.RequestPlayer!=nam) continue;
                // The proposal is removed before the players are checked, so it is gone even when
                // this returns false.
                Data.ProposeList.RemoveAt(i);
                // An empty FirstPlayer means the first player is chosen by a 50/50 draw between
                // the two sides.
                if(m.FirstPlayer=="")
                    m.FirstPlayer=Random.NextDouble()<0.5?m.RequestPlayer:m.ResponsePlayer;
                MatchPlay mp=new MatchPlay(m);
                Player pyr1=Player(mp.Play.FirstPlayer);
                Player pyr2=Player(mp.Play.SecondPlayer);
                if(pyr1==null||pyr2==null) return false;
                // Both players are moved into the new match and out of any archived play.
                pyr1.CurrentKey=pyr2.CurrentKey=mp.Key;
                pyr1.CurrentPlayID=pyr2.CurrentPlayID=-1;
                mp.Play.IsFirstLogin=mp.Play.IsSecondLogin=true;
                Data.MatchPlays.Add(mp);
                Data.Save(++_Revision);
                return true;
            }
        } return false; }
        public bool Put(string key, int y, int x){
            if(key==null) return false;
            lock(sync){
                MatchPlay mpb=GetMatchPlay(key);
                if(mpb==null) return false;
                if(!mpb.Play.Put(y, x, true)) return false;
                Data.Save(++_Revision);
            } return true;
        }
        public int MatchPlayCount(){ return Data.MatchPlays.Count; }
        /// <summary>
        /// Only valid while it is someone's turn. 1-status swaps the turn: Player1 (0) becomes
        /// Player2 (1) and back.
        /// </summary>
        public bool Pass(string key){
            if(key==null) return false;
            lock(sync){
                MatchPlay mpb=GetMatchPlay(key);
                if(mpb==null) return false;
                Play play=mpb.Play;
                if(play.MatchStatus==MatchStatus.Player1) play.Player1Pass=true;
                else if(play.MatchStatus==MatchStatus.Player2) play.Player2Pass=true;
                else return false;
                play.MatchStatus=(MatchStatus)(1-(int)play.MatchStatus);
                // A second pass by the other side enters Ending, where MakeDead and Agree settle
                // the result.
                if(play.Player1Pass && play.Player2Pass){
                    play.MatchStatus=MatchStatus.Ending;
                    play.Pre=null;
                    play.CheckPlace();
                }
                Data.Save(++_Revision);
            } return true;
        }
        /// <summary>
        /// During Ending, clicking a stone toggles its whole connected group between alive and
        /// dead. Only cells holding DeadBlack or higher are accepted.
        /// </summary>
        public bool MakeDead(string key, int y, int x){
            if(key==null) return false;
            lock(sync){
                MatchPlay mpb=GetMatchPlay(key);
                if(mpb==null) return false;
                Play p=mpb.Play;
                if(y<0||x<0||y>=p.Ban.GetLength(0)||x>=p.Ban.GetLength(1)) return false;
                IgoState state=p.Ban[y,x];
                if(state<IgoState.DeadBlack||p.MatchStatus!=MatchStatus.Ending) return false;
                int[,] bf=p.GetIntArray();
                // Marks with -1 every cell connected to (y,x) that holds the same value in the
                // array from GetIntArray.
                SetRen(bf, y, x, -1);
                // Relies on enum spacing: DeadBlack 3 becomes Black 5 and DeadWhite 4 becomes
                // White 6, and the reverse subtracts 2.
                IgoState toggled=state+(state<IgoState.Black?2:-2);
                for(int i=0;i<p.Size;i++)
                    for(int j=0;j<p.Size;j++)
                        if(bf[i, j]<0) p.Ban[i, j]=toggled;
                p.CheckPlace();
                Data.Save(++_Revision);
            } return true;
        }
        /// <summary>
        /// Scanline flood fill. Starting from ban[x,y], it sets every cell 4-connected to it with
        /// the same value to c and returns how many cells changed. Spans run along the first index,
        /// and the length of that dimension bounds both indexes.
        /// </summary>
        internal static int SetRen(int[,] ban, int x, int y, int c){
            LinkedList<int[]> lst=new LinkedList<int[]>();
            // Queue entry: span start and end on the first index, the line (second index), and the
            // parent line the span was found from.
            lst.AddLast(new int[]{x,x,y,y});
            int cont=ban[x,y], changed=0, cnt=ban.GetLength(0);
            do{
                int[] a=lst.First.Value;
                lst.RemoveFirst();
                int lx=a[0], rx=a[1], cy=a[2], py=a[3];
                int lx1=lx-1, rx1=rx+1;
                // Spans can be queued twice; one already filled is skipped here. When c equals the
                // starting value, this stops at once and returns 0.
                if(ban[lx,cy]==c) continue;
                while(rx+1<cnt && ban[rx+1,cy]==cont) rx++;
                while(lx>0 && ban[lx-1,cy]==cont) lx--;
                for(int i1=lx; i1<=rx; i1++)
                    if(ban[i1,cy]!=c) { changed++; ban[i1,cy]=c; }
                // After the span is widened, the parent line only needs its new overhangs scanned,
                // [new lx, old lx-1] and [old rx+1, new rx], because the original range was
                // already covered from it. Any other line is scanned over the whole span.
                if((cy-=1)>=0)
                    if(cy==py) {SetRenSub(ban,lst,lx,lx1,cy,cy+1,cont);
                              SetRenSub(ban,lst,rx1,rx,cy,cy+1,cont);}
                    else SetRenSub(ban,lst,lx,rx,cy,cy+1,cont);
                // cy was decremented above, so +2 gives the line just after the span's own line.
                if((cy=cy+2)<cnt)
                    if(cy==py) {SetRenSub(ban,lst,lx,lx1,cy,cy-1,cont);
                              SetRenSub(ban,lst,rx1,rx,cy,cy-1,cont);}
                    else SetRenSub(ban,lst,lx,rx,cy,cy-1,cont);
            }while(lst.Count>0);
            return changed;
        }
        /// <summary>
        /// Queues each maximal run of value c inside [lx,rx] on line y, recording py as its parent
        /// line. Runs are widened later in SetRen.
        /// </summary>
        static void SetRenSub(int[,] ban,LinkedList<int[]> lst,
            int lx,int rx,int y,int py,int c){
            while(lx<=rx){
                while(lx<rx && ban[lx,y]!=c) lx++;
                if(ban[lx,y]!=c) return;
                int lx1=lx;
                while(lx<=rx && ban[lx,y]==c) lx++;
                lst.AddLast(new int[]{lx1,lx-1,y,py});
            }
        }
        /// <summary>
        /// The player whose turn it is resigns. Non-temporary games are archived.
        /// </summary>
        public bool Giveup(string key){
            if(key==null) return false;
            lock(sync){
                MatchPlay mpb=GetMatchPlay(key);
                if(mpb==null) return false;
                if(mpb.Play.MatchStatus==MatchStatus.Player1) mpb.Play.Giveup(true);
                else if(mpb.Play.MatchStatus==MatchStatus.Player2) mpb.Play.Giveup(false);
                else return false;
                if(!mpb.IsTemp)
                    Data.PlayList.Add(mpb.Play);
                Data.Save(++_Revision);
            } return true;
        }
        /// <summary>
        /// Each named side records agreement on the Ending result; once both agree, the result is
        /// fixed and non-temporary games are archived. In a temporary match the name need not
        /// belong to a registered player.
        /// </summary>
        public bool Agree(string key,string nam){
            if(key==null) return false;
            lock(sync){
                MatchPlay mpb=GetMatchPlay(key);
                if(mpb==null) return false;
                Player ply=Player(nam);
                if(ply==null && !mpb.IsTemp) return false;
                if(nam==mpb.Play.FirstPlayer) mpb.Play.Player1Agree=true;
                else if(nam==mpb.Play.SecondPlayer) mpb.Play.Player2Agree=true;
                else return false;
                if(mpb.Play.Player1Agree && mpb.Play.Player2Agree)
                {
                    mpb.Play.SetResult(true);
                    if(!mpb.IsTemp)
                        Data.PlayList.Add(mpb.Play);
                }
                Data.Save(++_Revision);
            } return true;
        }
        /// <summary>
        /// Undo, allowed only in temporary matches that still have moves and have not reached
        /// Ending.
        /// </summary>
        public bool Back(string key){
            lock(sync){
                MatchPlay mpb=GetMatchPlay(key);
                if(mpb==null||!mpb.IsTemp||mpb.Play.Hand.Count==0
                    ||mpb.Play.MatchStatus>=MatchStatus.Ending) return false;
                mpb.Play.Hand.RemoveAt(mpb.Play.Hand.Count-1);
                // Passes the index of the new last move, which is -1 when the removed move was the
                // only one.
                mpb.Play.DoHand(mpb.Play.Hand.Count-1,true);
                Data.Save(++_Revision);
            } return true;
        }
        #endregion
	}
    
    #region enum
    /// <summary>
    /// Order matters: MakeDead accepts only values from DeadBlack up, and it relies on each Dead
    /// value being exactly 2 below its live colour.
    /// </summary>
    public enum IgoState:int {
        Empty=0,
        PlaceBlack=1,
        PlaceWhite=2,
        DeadBlack=3,
        DeadWhite=4,
        Black=5,
        White=6
    }
    /// <summary>
    /// Pass needs Player1 = 0 and Player2 = 1. CheckMatchPlay and Back treat values after Ending as
    /// final results.
    /// </summary>
    public enum MatchStatus:int {
        Player1,
        Player2,
        Ending,
        Draw,
        Player1Win,
        Player2Win
    }
    #endregion
}
