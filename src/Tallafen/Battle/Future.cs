namespace Tallafen.Battle
{
	/// <summary>
	/// 演出の開始時に呼ぶ処理と, その完了. 演出側は action を呼んで completed になるのを待つ.
	/// </summary>
	public class Future
	{
		public System.Action action;
		public bool completed;

		/// <summary>
		/// 何もせずにすぐ完了する.
		/// </summary>
		public static Future Empty()
		{
			// 完了済みなので, 呼ぶ側が action を差し替えても待たない.
			var f = new Future();
			f.action = () => { };
			f.completed = true;
			return f;
		}
	}
}
