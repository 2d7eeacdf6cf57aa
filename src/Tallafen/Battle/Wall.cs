using UnityEngine;

namespace Tallafen.Battle
{
	/// <summary>
	/// フィールドの壁. water はエンジェル以外が通れない水場.
	/// </summary>
	public class Wall : MonoBehaviour
	{
		public enum Type
		{
			normal,
			water,
		}

		public Type type;
	}
}
