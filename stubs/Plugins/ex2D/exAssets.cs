// Stands in for ex2D's asset types: exGUIBorder (a nine-slice border description) and
// exBitmapFont (a bitmap font description, of which the scripts read the name and size).
using UnityEngine;

public class exGUIBorder : ScriptableObject { }

public class exBitmapFont : ScriptableObject
{
	public int size = 32;
}
