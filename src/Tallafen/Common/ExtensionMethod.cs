/*
 * Extension helpers for GameObject and Transform: a combined active check and a list of a
 * transform's direct children.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Tallafen.Common
{
	public static class ExtensionMethod
	{
		public static bool GetActive(this GameObject go)
		{
			// activeInHierarchy is already false when the object itself is inactive, so this is
			// true only when the object and all its parents are active.
			return go.activeSelf && go.activeInHierarchy;
		}

		public static bool GetActive(this Transform trans)
		{
			return GetActive(trans.gameObject);
		}

		/// <summary>
		/// Only direct children are returned, in sibling order. With isContainsDeactive false,
		/// children whose own active flag is off are skipped.
		/// </summary>
		public static List<Transform> GetChildren(this Transform trans, bool isContainsDeactive = true)
		{
			List<Transform> children = new List<Transform>();
			for (int i = 0; i < trans.childCount; i++)
			{
				Transform child = trans.GetChild(i);
				if (isContainsDeactive || child.gameObject.activeSelf)
				{
					children.Add(child);
				}
			}
			return children;
		}
	}
}
