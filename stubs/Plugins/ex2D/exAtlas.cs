// Stands in for ex2D's exAtlas: a texture atlas asset, a list of named elements.
// Art is missing here: an atlas without a texture is a blank placeholder, and it answers any name
// it does not know yet with a new blank element, as placeholders do for missing art.
using System.Collections.Generic;
using UnityEngine;

public class exAtlas : ScriptableObject
{
	[System.Serializable]
	public class Element
	{
		public string name = "";
		public Rect coords;
	}

	public Texture2D texture;
	public Element[] elements = new Element[0];

	public int GetIndexByName(string _name)
	{
		if (elements == null) elements = new Element[0];
		for (int i = 0; i < elements.Length; ++i)
			if (elements[i] != null && elements[i].name == _name) return i;
		if (texture != null || string.IsNullOrEmpty(_name)) return -1;
		var list = new List<Element>(elements) { new Element { name = _name } };
		elements = list.ToArray();
		return elements.Length - 1;
	}
}
