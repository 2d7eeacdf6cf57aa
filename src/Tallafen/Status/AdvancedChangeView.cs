namespace Tallafen.Status
{
	/// <summary>
	/// パスワード変更の入力画面（入力はAdvancedView.changeDataへ）
	/// </summary>
	public class AdvancedChangeView : AdvancedSubView
	{
	}
}
