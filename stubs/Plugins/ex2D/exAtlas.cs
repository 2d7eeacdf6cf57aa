// Stands in for ex2D's exAtlas: a texture atlas asset, a list of named elements.
// Art is missing here: an atlas without a texture is a blank placeholder with unnamed blank elements, and
// it gives a name it does not know yet the next unnamed one, as placeholders do for missing art. The
// array is made up front, since callers read `elements` before they look a name up.
using System;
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
	public Element[] elements = Blank(64);

	static Element[] Blank(int count)
	{
		var blank = new Element[count];
		for (int i = 0; i < count; ++i) blank[i] = new Element();
		return blank;
	}

	public int GetIndexByName(string _name)
	{
		if (elements == null) elements = Blank(64);
		for (int i = 0; i < elements.Length; ++i)
			if (elements[i] != null && elements[i].name == _name) return i;
		if (texture != null || string.IsNullOrEmpty(_name)) return -1;
		int free = Array.FindIndex(elements, e => e != null && e.name == "");
		if (free < 0)
		{
			free = elements.Length;
			Element[] grown = Blank(elements.Length * 2 + 1);
			Array.Copy(elements, grown, elements.Length);
			elements = grown;
		}
		elements[free].name = _name;
		return free;
	}
}
