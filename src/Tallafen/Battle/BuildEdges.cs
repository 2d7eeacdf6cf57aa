/*
 * Rebuilds the two-way neighbour lists of every Node in the scene, linking each pair whose
 * straight line the BattleField wall test does not block; with no BattleField every pair is
 * linked.
 */
using UnityEngine;

namespace Tallafen.Battle
{
	/// <summary>
	/// 全ノードの間で, 壁を挟まない組に辺を張る.
	/// </summary>
	public static class BuildEdges
	{
		public static void Run()
		{
			var nodes = Object.FindObjectsOfType<Node>();
			var field = Object.FindObjectOfType<BattleField>();
			foreach (var n in nodes)
			{
				// Clearing first keeps repeated runs from adding duplicate edges.
				n.edges.Clear();
			}
			for (int i = 0; i < nodes.Length; i++)
			{
				for (int j = i + 1; j < nodes.Length; j++)
				{
					var a = nodes[i].transform.position;
					var b = nodes[j].transform.position;
					// 壁を横切る組は繋がない.
					if (field != null && field.WallTest(a, b, 0.5f))
					{
						continue;
					}
					nodes[i].edges.Add(nodes[j]);
					nodes[j].edges.Add(nodes[i]);
				}
			}
		}
	}
}
