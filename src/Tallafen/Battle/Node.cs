using UnityEngine;
using System.Collections.Generic;

namespace Tallafen.Battle
{
	/// <summary>
	/// ユニットが歩く経路のノード. 辺は BuildEdges.Run で張られる.
	/// </summary>
	public class Node : MonoBehaviour
	{
		/// <summary>壁を挟まずに直接行ける隣のノード.</summary>
		public List<Node> edges = new List<Node>();
		/// <summary>ノードの大きさ (半径).</summary>
		public float size = 0.5f;
	}
}
