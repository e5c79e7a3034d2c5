/*
 * Describes a connected player: name, last access time, and the number and key of the current
 * game, which start as -1 and null. It also computes layout geometry in unit coordinates. PointF
 * spaces n points evenly on a circle around the centre, and RectangleF builds a square around one
 * of them.
 */
using System;

namespace KomiGo
{
    /// <summary>プレイヤー情報</summary>
    [Serializable()]
    public class Player
    {
        /// <summary>最終操作時間</summary>
        public DateTime Access;
        /// <summary>名前</summary>
        private String _Name;
        /// <summary>現在対局中の対局番号（0～）</summary>
        private Int32 _CurrentPlayID;
        /// <summary>現在対局中のキー（なければnull）</summary>
        private String _CurrentKey;

        public String Name
        {
            get { return _Name; }
            set { _Name = value; }
        }
        public Int32 CurrentPlayID
        {
            get { return _CurrentPlayID; }
            set { _CurrentPlayID = value; }
        }
        public String CurrentKey
        {
            get { return _CurrentKey; }
            set { _CurrentKey = value; }
        }

        public Player()
        {
        }

        /// <summary>初期化</summary>
        /// <param name="s">プレイヤー名</param>
        public Player(String s)
        {
            Access = DateTime.Now;
            _Name = s;
            _CurrentPlayID = -1;
            _CurrentKey = null;
        }

        public System.Drawing.PointF PointF(Int32 i, Int32 n)
        {
            System.Single radius = .32f;
            // Radius 0.32 around (0.5, 0.5): i = 0 gives (0.82, 0.5), and with n = 4, i = 1 gives
            // about (0.5, 0.82).
            return new System.Drawing.PointF((System.Single)(Math.Cos(2 * i * Math.PI / n) * radius + 0.5),
                (System.Single)(Math.Sin(2 * i * Math.PI / n) * radius + 0.5));
        }
        public System.Drawing.RectangleF RectangleF(Int32 i, Int32 n)
        {
            System.Single half = .16f;
            System.Drawing.PointF pt = PointF(i, n);
            // The square has side 0.32 centred on the point, e.g. (0.66, 0.34, 0.32, 0.32) for i =
            // 0.
            return new System.Drawing.RectangleF(pt.X - half, pt.Y - half, half * 2, half * 2);
        }
    }

}
