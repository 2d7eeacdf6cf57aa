namespace Tallafen.Battle
{
	/// <summary>
	/// Factory が作るもの (合体スキル, アイテム効果). 作られると OnInit, OnEnter, 毎ターン OnTurn,
	/// 駒が加わると OnAdd, 消える時に OnExit.
	/// </summary>
	public interface IProduct
	{
		IParamater CurrentParamater { get; set; }
		bool EqualToParamater(IParamater paramater);
		void OnInit();
		void OnEnter();
		void OnTurn();
		void OnExit();
		void OnAdd(Unit u);
	}
}
