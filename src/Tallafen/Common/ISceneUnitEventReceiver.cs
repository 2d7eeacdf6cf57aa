namespace Tallafen.Common
{
	/// <summary>
	/// Receives the unit screen's header buttons from NativeSceneManager.
	/// </summary>
	public interface ISceneUnitEventReceiver
	{
		void OnTouchSortButton();
		void OnTouchLevelUpButton();
		void OnTouchCompoButton();
	}
}
