using UnityEngine;

namespace Tallafen.Coop
{
	/// <summary>
	/// Base of the component that holds the co-op system's operations (CoopOperationQueue).
	/// </summary>
	public class OperationQueue : MonoBehaviour
	{
	}
}
