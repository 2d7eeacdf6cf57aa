namespace Tallafen.Common
{
	/// <summary>
	/// One Google account of the device, as a GoogleAccountBox row shows it.
	/// </summary>
	public class GoogleAccountModel
	{
		public string name = string.Empty;
	}
}
