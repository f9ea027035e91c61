namespace ZalneNex.Utility.ChineseCalender
{
	/// <summary>
	/// 干支地支类
	/// </summary>
	public class TDiZhi
	{
		/// <summary>
		/// 基本类型：地支结构的值
		/// </summary>
		public etDiZhi  ID;

		/// <summary>
		/// 取地支名称
		/// </summary>
		public string Name
		{
			get{return GetDiZhiName(ID);}
		}

		/// <summary>
		/// 取地支对应的生肖动物名
		/// </summary>
		public string ShengXiao
		{
			get{return GetShengXiaoName(ID);}
		}

		/// <summary>
		/// 构造函数
		/// </summary>
		public TDiZhi()
		{
				// The default value is dzZi, the first branch.
				ID = etDiZhi.dzZi;
		}

		/// <summary>
		/// 构造函数
		/// </summary>
		public TDiZhi(etDiZhi adz)
		{
			ID = adz;
		}

		/// <summary>
		/// 构造函数（以int代替enum，以便于跟外面方便沟通）
		/// </summary>
		/// <param name="i"></param>
		public TDiZhi(int i)
		{
			// Any value outside 1..12, including 0, falls back to dzZi instead of throwing.
			if (i<1 || i>12)
			{
				ID = etDiZhi.dzZi;
			}
			else
			{
				ID = (etDiZhi)i;
			}
		}

		/// <summary>
		/// 地支滚动+
		/// </summary>
		public void Inc()
		{
			ID = IncDZ(ID);
		}

		/// <summary>
		/// 地支滚动+X
		/// </summary>
		/// <param name="i"></param>
		public void Add(int i)
		{
			ID = IncDZ(ID, i);
		}

		/// <summary>
		/// 地支滚动-
		/// </summary>
		public void Dec()
		{
			ID = DecDZ(ID);
		}

		/// <summary>
		/// 取地支对应的生肖名
		/// </summary>
		/// <param name="adz"></param>
		/// <returns></returns>
		public static string GetShengXiaoName(etDiZhi adz)
		{
			string[] arrName = new string[]
				{"鼠","牛","虎","兔","龙","蛇","马","羊","猴","鸡","狗","猪"};
			// The enum is 1-based, so 1 maps to index 0; a value outside 1..12 cast to etDiZhi
			// throws IndexOutOfRangeException.
			return arrName[(int)adz-1];
		}

		/// <summary>
		/// 地支名称
		/// </summary>
		/// <param name="adz"></param>
		/// <returns></returns>
		public static string GetDiZhiName(etDiZhi adz)
		{
			string[] arrName = new string[]
				{"子","丑","寅","卯","辰","巳","午","未","申","酉","戌","亥"};
			return arrName[(int)adz-1];
		}

		/// <summary>
		/// 地支滚动+
		/// </summary>
		/// <param name="adz"></param>
		/// <returns></returns>
		public static etDiZhi IncDZ(etDiZhi adz)
		{
			return IncDZ(adz, 1);
		}

		/// <summary>
		/// 地支滚动-
		/// </summary>
		/// <param name="adz"></param>
		/// <returns></returns>
		public static etDiZhi DecDZ(etDiZhi adz)
		{
			return IncDZ(adz, -1);
		}

		/// <summary>
		/// 地支前滚/后滚
		/// </summary>
		/// <param name="adz"></param>
		/// <param name="i">前进/后退位数</param>
		/// <returns></returns>
		public static etDiZhi IncDZ(etDiZhi adz, int i)
		{
			// The modulo keeps the loop under 12 steps; C# keeps the sign, so -13 becomes -1 and
			// 25 becomes 1.
			int j = i%12;
			if (j==0)
			{
				return adz;
			}
			else
			{
				int ar = (int)adz;

				if (j>0)
				{
					for (int x=0; x<j; x++)
					{
						ar ++ ;
						if (ar>12)
						{
							// Stepping wraps 12 back to 1; for example 11 plus 3 gives 2.
							ar = 1;
						}
					}
				}
				else
				{
					for (int x=0; x>j; x--)
					{
						ar -- ;
						if (ar<1)
						{
							// Stepping wraps 1 back to 12; for example 2 minus 3 gives 11.
							ar = 12;
						}
					}
				}
				return (etDiZhi)ar;
			}
		}
	}


}
