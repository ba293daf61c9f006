/*
 * Stores credit figures as strings and derives two read-only values from them: an icon path for
 * the level and the percentage of good ratings. Both derived properties accept assignments but
 * ignore them, so only the four string properties carry state. The constructor sets every string
 * to empty, which the derived getters treat as "no data" rather than trying to parse it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace CloudTaobao
{
    public class Credit
    {
        public Credit()
        {
            this.good_num = "";
            this.level = "";
            this.score = "";
            this.total_num = "";
        }

        public string good_num
        {
            get;
            set;
        }
        public string level
        {
            get;
            set;
        }
        public string score
        {
            get;
            set;
        }
        public string total_num
        {
            get;
            set;
        }

        public string levelUri
        {
            get 
            { 
                // An empty level gives an empty path without parsing; a non-numeric level makes
                // Convert.ToInt32 throw.
                if (this.level == "")
                    return "";
                int levelnum = Convert.ToInt32(this.level);
                // Levels come in four bands of five: 1–5 red, 6–10 zuan, 11–15 king and 16–20
                // gold. The digit in the file name is (level − 1) % 5 + 1, so level 12 gives
                // icons/king2.png.
                switch(levelnum)
                {
                    case 1:
                        return "icons/red1.png";
                    case 2:
                        return "icons/red2.png";
                    case 3:
                        return "icons/red3.png";
                    case 4:
                        return "icons/red4.png";
                    case 5:
                        return "icons/red5.png";
                    case 6:
                        return "icons/zuan1.png";
                    case 7:
                        return "icons/zuan2.png";
                    case 8:
                        return "icons/zuan3.png";
                    case 9:
                        return "icons/zuan4.png";
                    case 10:
                        return "icons/zuan5.png";
                    case 11:
                        return "icons/king1.png";
                    case 12:
                        return "icons/king2.png";
                    case 13:
                        return "icons/king3.png";
                    case 14:
                        return "icons/king4.png";
                    case 15:
                        return "icons/king5.png";
                    case 16:
                        return "icons/gold1.png";
                    case 17:
                        return "icons/gold2.png";
                    case 18:
                        return "icons/gold3.png";
                    case 19:
                        return "icons/gold4.png";
                    case 20:
                        return "icons/gold5.png";
                    // Zero, negative levels and anything above 20 end up here and get an empty
                    // path.
                    default:
                        return "";
                }
            }
            set
            {
                // 由level算出，赋值不改变它
            }
         }

        public float good_rate
        {
            get 
            {
                // If either count is empty, no rate can be computed, so 0 is returned.
                if (total_num == "" || good_num == "")
                    return 0;
                int total = Convert.ToInt32(total_num);
                int good = Convert.ToInt32(good_num);
                // Guards the division, which in floating point would otherwise give infinity or
                // NaN instead of throwing.
                if (total == 0)
                    return 0;
                // Multiplying by 100f first makes the division floating-point: 3 good out of 4
                // total gives 75.0, where integer division would give 0.
                return good * 100f / total;
            }
            set 
            {
                // 由good_num和total_num算出，赋值不改变它
            }
        }
    }
}
