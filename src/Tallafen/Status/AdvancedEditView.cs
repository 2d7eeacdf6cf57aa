namespace Tallafen.Status
{
	/// <summary>
	/// アカウント登録の入力画面（入力はAdvancedView.registDataへ）
	/// </summary>
	public class AdvancedEditView : AdvancedSubView
	{
	}
}
