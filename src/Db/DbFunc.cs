/*
 * Static helpers for building SQL text by hand and for reading database column values. Each GetDb*
 * method turns a DBNull into its type's zero value ("", 0, false, default DateTime, 0.0 or 0m) and
 * otherwise unboxes the object to that exact type. IsDitital checks whether a string is a plain
 * signed decimal number.
 */
using System;

namespace ZalneNex.Db
{
    /// <summary>
    /// 常用数据库代码.
    /// </summary>
    public class DbFunc
    {
        public static void ShowDbErr(System.Exception ex,string strFunc)
        {
            // Prints the exception type, its message and the caller-supplied function name, as in
            // "Error<<Load>>:System.InvalidOperationException:...".
            Console.WriteLine("Error<<{2}>>:{0}:{1}",ex.GetType().ToString(), ex.Message, strFunc);
        }
        public static string StrcatWhere(string strSql)
        {
            // Chains conditions onto a statement. "select * from t " becomes "select * from t
            // where ", and once "a=1 " has been added the next call appends "and ". The test is
            // case-sensitive, so an upper-case WHERE is not seen.
            strSql += strSql.Contains("where") ? "and " : "where ";
            return strSql;
        }

        public static string GetDbString(object obj)
        {
            string ret = "";
            // A null obj throws at GetType, and a value of any other type throws
            // InvalidCastException at the cast.
            if (obj.GetType().ToString() != "System.DBNull")
                ret = (string)obj;
            return ret;
         }
        public static int GetDbInt(object obj)
        {
            int ret = 0;
            if (obj.GetType().ToString()!= "System.DBNull")
            {
                // This is an unboxing cast, so the boxed value must be exactly an int; a boxed
                // short or long throws.
                ret = (int)obj;
            }
            return ret;
        }
        public static System.DateTime GetDbDate(object obj)
        {
            System.DateTime ret = new DateTime();
            if (obj.GetType().ToString() != "System.DBNull")
            {
                ret = (System.DateTime)obj;
            }
            return ret;
        }
        public static bool GetDbBool(object obj)
        {
            bool ret = false;
            if (obj.GetType().ToString() != "System.DBNull")
            {
                ret = (bool)obj;
            }
            return ret;
        }
        public static double GetDbDouble(object obj)
        {
            double ret=0;
            if (obj.GetType().ToString() != "System.DBNull")
            {
                ret = (double)obj;
            }
            return ret;
        }
        public static Decimal GetDbDecimal(object obj)
        {
            decimal ret = 0;
            if (obj.GetType() != typeof(System.DBNull))
            {
                ret = (decimal)obj;
            }
            return ret;
        }
        /// <summary>
        /// 判断是否是数字的方法
        /// </summary>
        public static bool IsDitital(string strValue)
        {
            // Accepts an optional leading minus, digits and at most one dot that is not the first
            // character. "-12.5" and "3." pass, while ".5", "1.2.3", "1-2" and "" fail.
            if (strValue.Length == 0) return false;
            bool fHasDot = false;//已有小数点
            bool fMinus = false;//已有负号
            for (int i = 0; i < strValue.Length; i++)
            {
                char c = strValue[i];
                if (c == '.')
                {
                    if (i == 0) return false;   //0位不能为点
                    if (!fHasDot)
                        fHasDot = true;
                    else
                        return false;
                }
                else if (c == '-')
                {
                    if (i != 0) return false;   //负号只能在0位
                    if (!fMinus)
                        fMinus = true;
                    else
                        return false;
                }
                else if (!System.Char.IsDigit(c))
                {
                    return false;
                }
            }
            // Only a minus and a dot remain when no digit is there, as in "-" or "-.".
            return strValue.Trim('-', '.').Length > 0;
        }
    }

}
