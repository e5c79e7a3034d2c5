/*
 * Holds the program's players, game records, match proposals and matches as lists, and stores them
 * as XML in Data.txt beside the executable. Save serializes the whole object and prints a one-line
 * count summary. On failure it appends the exception message to log.txt and returns false. Load
 * deserializes a file and swaps in the loaded lists, but empties the proposals instead of
 * restoring them. Info reports the list counts and tallies game records by board size.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;

namespace KomiGo
{
  [Serializable]
  public class Data
  {
    const string FileName = "Data.txt";

    List<Player> _PlayerList;
    public List<Player> PlayerList { get { return _PlayerList; } }

    List<Play> _PlayList;
    public List<Play> PlayList { get { return _PlayList; } }

    List<MatchCondition> _ProposeList; // 申込
    public List<MatchCondition> ProposeList { get { return _ProposeList; } }

    List<MatchPlay> _MatchPlays;
    public List<MatchPlay> MatchPlays { get { return _MatchPlays; } set { _MatchPlays = value; } }

    public string Info
    {
      get
      {
        int[] s = new int[3];
        // Maps board size to a slot: 9/4-2=0, 13/4-2=1, 19/4-2=2.
        foreach (Play p in _PlayList) { s[p.Size / 4 - 2]++; }
        return string.Format("プレーヤ : {0}  対局 : {1}  申込み : {2}\r\n棋譜 : {3}\r\n  9路盤 : {4}\r\n 13路盤 : {5}\r\n 19路盤 : {6}", 
          _PlayerList.Count, _MatchPlays.Count, _ProposeList.Count, _PlayList.Count, s[0], s[1], s[2]);
      }
    }


    public Data()
    {
      _PlayerList = new List<Player>();
      _PlayList = new List<Play>();
      _ProposeList = new List<MatchCondition>();
      MatchPlays = new List<MatchPlay>();
    }

    internal bool Save(int rev)
    {
      try
      {
        Console.Write("-");
        XmlSerializer xs = new XmlSerializer(typeof(Data));
        // Makes the relative FileName resolve next to the assembly rather than in the directory
        // the process was started from.
        Environment.CurrentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        using (StreamWriter sw = new StreamWriter(FileName))
          xs.Serialize(sw, this);
        Console.WriteLine(" {0} {1:D4} MatchPlays {2}  Players {3}  Propose {4}", 
          DateTime.Now.ToString("MM/dd HH:mm"), rev, MatchPlays.Count, PlayerList.Count, ProposeList.Count);
      }
      catch(Exception ex)
      {
        Environment.CurrentDirectory = Path.GetDirectoryName(GetType().Assembly.Location);
        // Appends to the log with code page 932 encoding.
        using (StreamWriter sw = new StreamWriter("log.txt", true, Encoding.GetEncoding(932)))
          sw.WriteLine("{0} {1}", DateTime.Now.ToString("yy/MM/dd HH:mm"), ex.Message);
        return false;
      }
      return true;
    }

    internal bool Load(string fnam)
    {
      try
      {
        XmlSerializer xs = new XmlSerializer(typeof(Data));
        Environment.CurrentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        Data kd;
        // A null or empty name falls back to Data.txt.
        using (StreamReader sr = new StreamReader(!string.IsNullOrEmpty(fnam) ? fnam : FileName))
          kd = (Data)xs.Deserialize(sr);

        // Fields are replaced only after deserialization succeeds, so a failed load leaves the
        // current lists as they were.
        _PlayerList = kd._PlayerList;
        _PlayList = kd._PlayList;
        // Proposals are cleared, not taken from the loaded data.
        _ProposeList.Clear();
        MatchPlays = kd.MatchPlays;
        Console.WriteLine(" {0} Load", DateTime.Now.ToString("MM/dd HH:mm"));
      }
      catch
      {
        return false;
      }
      return true;
    }
  }
}
