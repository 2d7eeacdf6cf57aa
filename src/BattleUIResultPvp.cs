/*
 * Shows the PvP battle result panel. Awake binds the panel to the battle UI camera and finds the
 * stock-count text, Activate writes the stock number into it, and mouse input closes the battle
 * when the OK button is released.
 */
using UnityEngine;

public class BattleUIResultPvp : BattleUI
{
	[SerializeField] private exSpriteFont m_textStockCount;

	//---------------------------------------------------------------------------------------

	void Awake()
	{
		// set own camera. 
		GetComponent<LiquidScreen>().SetCamera(Singleton<BattleCameraUI>.I.camera);

		// Replaces any inspector value, so a child object named exactly "TextStockCount" with an
		// exSpriteFont is required.
		m_textStockCount = transform.FindChild("TextStockCount").GetComponent<exSpriteFont>();
	}

	//---------------------------------------------------------------------------------------

	public void Activate( int stock )
	{
		m_textStockCount.text = stock.ToString();
	}

	//---------------------------------------------------------------------------------------

	//PC専用
	public override void HandleMouseButton()
	{
		if( Input.GetMouseButtonDown( 0 ) ) {
			BattleUIButton.Raycast( Input.mousePosition, null );
		}

		if( Input.GetMouseButtonUp( 0 ) ) {
			// Close runs only when hitButtonType is ResultOk on release; any other type does
			// nothing.
			switch( BattleUIButton.hitButtonType ) {
				case BattleUIButton.Type.ResultOk:
					battleController.Close( string.Empty );
					break;
			}
		}
	}
}
