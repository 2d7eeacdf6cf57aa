using System.Collections.Generic;

namespace Tallafen.Battle
{
	/// <summary>
	/// キーごとに最後に使ったターンを覚える. 同じ組の処理を続けて行わないために使う.
	/// </summary>
	public class LastUseTable<T>
	{
		private Dictionary<T, int> m_table = new Dictionary<T, int>();

		/// <summary>
		/// key を turn に使ったことにする. 直前 (interval ターン以内) に使っていれば false.
		/// </summary>
		public bool Use(T key, int turn, int interval)
		{
			int last;
			if (m_table.TryGetValue(key, out last) && turn - last < interval)
			{
				return false;
			}
			m_table[key] = turn;
			return true;
		}

		public void Clear()
		{
			m_table.Clear();
		}
	}
}
