/*
 * Keeps at most one product per matching parameter, runs each product's lifecycle calls on create
 * and remove, and broadcasts turn and unit-added events to every product.
 */
using System.Collections.Generic;
using System.Linq;

namespace Tallafen.Battle
{
	/// <summary>
	/// IProduct を作って持っておく. 同じパラメータのものは1つだけ.
	/// </summary>
	public class Factory<T> where T : IProduct, new()
	{
		private List<T> m_products = new List<T>();

		public List<T> Products
		{
			get { return m_products; }
		}

		/// <summary>
		/// Matching uses each product's EqualToParamater and the first match wins; no match gives
		/// default(T).
		/// </summary>
		public T Find(IParamater paramater)
		{
			return m_products.FirstOrDefault(p => p.EqualToParamater(paramater));
		}

		/// <summary>
		/// paramater のものが無ければ作って開始する. 作ったら true.
		/// </summary>
		public bool Create(IParamater paramater)
		{
			if (Find(paramater) != null)
			{
				return false;
			}
			// The parameter is set before OnInit, and OnEnter runs only after the product is
			// already in the list.
			var p = new T();
			p.CurrentParamater = paramater;
			p.OnInit();
			m_products.Add(p);
			p.OnEnter();
			return true;
		}

		/// <summary>
		/// paramater のものを終わらせて捨てる.
		/// </summary>
		public void Remove(IParamater paramater)
		{
			var p = Find(paramater);
			if (p != null)
			{
				m_products.Remove(p);
				p.OnExit();
			}
		}

		public void Turn()
		{
			// Iterating a copy lets a callback create or remove products without breaking the
			// loop.
			foreach (var p in m_products.ToList())
			{
				p.OnTurn();
			}
		}

		public void Add(Unit u)
		{
			foreach (var p in m_products.ToList())
			{
				p.OnAdd(u);
			}
		}

		public void Clear()
		{
			foreach (var p in m_products.ToList())
			{
				p.OnExit();
			}
			m_products.Clear();
		}
	}
}
