using UnityEngine;

public partial class Setting
{
	private const int HOST_INDEX_MAIN = 0;
	private const int HOST_INDEX_IMAGE = 1;
	private const int HOST_INDEX_SSL = 2;
	private const int HOST_INDEX_WEBSOCKET = 3;

	public static string GetHostName()
	{
		return GetEnvironmentHost( HOST_INDEX_MAIN );
	}

	public static string GetImgHostName()
	{
		return GetEnvironmentHost( HOST_INDEX_IMAGE );
	}

	public static string GetSSLHostName()
	{
		return GetEnvironmentHost( HOST_INDEX_SSL );
	}

	public static string GetWebSocketHostName()
	{
		return GetEnvironmentHost( HOST_INDEX_WEBSOCKET );
	}

	/// <summary>
	/// Reads the host at index from the LabeledArrayEnum labels of the current environment; an
	/// environment without that label gives an empty string.
	/// </summary>
	private static string GetEnvironmentHost( int index )
	{
		string[] labels = LabeledArrayEnumAttribute.GetLabels( I.env );
		if ( labels == null || labels.Length <= index )
		{
			return string.Empty;
		}
		return labels[index];
	}
}
