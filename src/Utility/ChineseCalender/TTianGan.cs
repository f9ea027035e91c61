/*
 * Models the ten heavenly stems as enum values 1 to 10, with a mutable wrapper holding one stem.
 * The wrapper's Add, Inc and Dec all go through the static IncTG, which steps cyclically so that
 * moving past the tenth value wraps to the first and the reverse. Name turns the current value
 * into its character through GetTianName.
 */
namespace ZalneNex.Utility.ChineseCalender
{
    /// <summary>
    /// 中国传统历法中，天干
    /// </summary>
    public enum etTianGan
    {
        tgJia = 1,
        tgYi = 2,
        tgBing = 3,
        tgDing = 4,
        tgWu = 5,
        tgJi = 6,
        tgGeng = 7,
        tgXin = 8,
        tgRen = 9,
        tgGui = 10
    };
    /// <summary>
    /// 中国传统历法中，天干
    /// </summary>
    public class TTianGan
    {
        /// <summary>
        /// 天干取值
        /// </summary>
        public etTianGan ID;
        /// <summary>
        /// 天干结构初始化
        /// </summary>
        public TTianGan()
        {
            ID = etTianGan.tgJia;
        }
        /// <summary>
        /// 天干结构初始化
        /// </summary>
        public TTianGan(etTianGan aid)
        {
            ID = aid;
        }
        /// <summary>
        /// 天干结构初始化
        /// </summary>
        public TTianGan(int aid)
        {
            // Values outside 1..10, such as 0 or 11, fall back to tgJia instead of being cast.
            if (aid < 1 || aid > 10)
            {
                ID = etTianGan.tgJia;
            }
            else
            {
                ID = (etTianGan)aid;
            }
        }
        public string Name { get { return TTianGan.GetTianName(ID); } }
        public void Add(int i)
        {
            ID = TTianGan.IncTG(ID, i);
        }
        public static string GetTianName(etTianGan atg)
        {
            string[] aTianNames = {"甲", "乙", "丙", "丁", "戊", "己", "庚", "辛", "壬", "癸"};
            // The enum starts at 1, so the index is the value minus one; any ID outside 1..10
            // makes this index out of range.
            return aTianNames[(int)atg - 1];
        }
        public void Inc()
        {
            ID = TTianGan.IncTG(ID);
        }
        public void Dec()
        {
            ID = TTianGan.DecTG(ID);
        }
        public static etTianGan IncTG(etTianGan atg)
        {
            return TTianGan.IncTG(atg, 1);
        }
        public static etTianGan DecTG(etTianGan atg)
        {
            return TTianGan.IncTG(atg, -1);
        }
        public static etTianGan IncTG(etTianGan atg, int i)
        {
            // The C# remainder keeps the sign of i, so i = 13 gives 3 and i = -12 gives -2; whole
            // cycles of ten are dropped.
            int irem = i % 10;
            if (irem == 0) return atg;
            int i1 = (int)atg;
            if (irem > 0)
            {
                // Each forward step wraps 10 to 1, so tgRen (9) plus 3 passes 10 and 1 and ends on
                // 2, tgYi.
                for (int i2 = 0; i2 < irem; i2++)
                {
                    i1++;
                    if (i1 > 10) i1 = 1;
                }
            }
            else
            {
                // Each backward step wraps 1 to 10, so tgJia minus 2 passes 10 and ends on 9,
                // tgRen.
                for (int i2 = 0; i2 > irem; i2--)
                {
                    i1--;
                    if (i1 < 1) i1 = 10;
                }
            }
            return (etTianGan)i1;
        }
    }
}
