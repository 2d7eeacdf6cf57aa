/*
 * Lets a Nullable instance be used as a condition, which is true when the reference is not null.
 */
using UnityEngine;

public class Nullable
{
	public static implicit operator bool(Nullable o)
	{
	    return o != null;
	}
}
