namespace Tallafen.Status
{
	/// <summary>
	/// セキュリティの質問の変更画面
	/// </summary>
	public class AdvancedChangeQuestionView : AdvancedSubView
	{
	}
}
