namespace Tallafen.Status
{
	/// <summary>
	/// Googleアカウント連携の画面
	/// </summary>
	public class AdvancedGoogleView : AdvancedSubView
	{
	}
}
