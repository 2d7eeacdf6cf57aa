/*
 * Closes the communicating display by delegating to HideLoading.
 */
namespace Tallafen.Common
{
	public partial class NativeSceneManager
	{
		/// <summary>
		/// ShowCommunicatingで出した通信中表示を閉じる
		/// </summary>
		public void CloseCommunicating()
		{
			HideLoading();
		}
	}
}
