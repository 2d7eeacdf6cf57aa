// Stands in for SysFont's SysFontText (text drawn with the device's system font): a component that keeps
// the sizes set on it, as the scripts set them.
using UnityEngine;

public class SysFontText : MonoBehaviour
{
	public int MaxWidthPixels;
	public int MaxHeightPixels;
	public int FontSize;
}
