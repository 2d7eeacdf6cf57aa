namespace Tallafen.Common
{
	/// <summary>
	/// Id of a pickable item, as the server numbers them (the level editor writes it as an int).
	/// No id is named in the scripts.
	/// </summary>
	public enum ItemState
	{
	}
}
