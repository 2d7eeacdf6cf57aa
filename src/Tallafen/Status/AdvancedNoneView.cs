namespace Tallafen.Status
{
	/// <summary>
	/// アカウント未登録の画面（登録ボタンはAdvancedView.OnTouchRegistButtonへ）
	/// </summary>
	public class AdvancedNoneView : AdvancedSubView
	{
	}
}
