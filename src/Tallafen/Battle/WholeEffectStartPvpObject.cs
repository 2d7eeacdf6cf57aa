/*
 * Fills the PvP opening screen with both players' names, ranks, win streaks, total power and
 * bust-up textures, then on start runs the battle-start camera move and sound. The enemy is the
 * first active coop slot other than the player's own. The manager passes cIId as the own character
 * id and cIId2 as the enemy's.
 */
using System;
using System.Linq;
using Tallafen.Common;
using UnityEngine;
using Tallafen.Coop;

namespace Tallafen.Battle
{
public class WholeEffectStartPvpObject : WholeEffectObject
{
	#region MonoBehaviour

	[SerializeField] private MeshRenderer m_PlayerCharaBustUp;
	[SerializeField] private MeshRenderer m_EnemyCharaBustUp;

	[SerializeField] private TextMesh m_EnemyWinCount;
	[SerializeField] private TextMesh m_EnemySumPower;
	[SerializeField] private TextMesh m_EnemyName;
	[SerializeField] private TextMesh m_EnemyRank;

	[SerializeField] private TextMesh m_MyWinCount;
	[SerializeField] private TextMesh m_MySumPower;
	[SerializeField] private TextMesh m_MyName;
	[SerializeField] private TextMesh m_MyRank;

	#endregion

    private class PvPStatus
    {
        public int userId;
        public int totalBattleCount;
        public int totalWinCount;
        public int connectionLevel;
        public int consecutiveVictories;
        public int maxConsecutiveVictories;
        public int dayConsecutiveVictories;
    }

    #region Method

    public int eSumPower;

    public override void OnInit(int ownCIId, int enemyCIId, PvPUiReady.PvPStatus ownPvPStatus, PvPUiReady.PvPStatus enemyPvPStatus)
    {
        var enemySlotInfos = Singleton<CoopManager>.I.GetActiveSlotInfosWithoutMySlot();
        // With no other active slot, the method returns before touching any text or texture, which
        // keep their previous values.
        if (enemySlotInfos.Count() == 0)
        {
            return;
        }
        var enemySlotInfo = enemySlotInfos.First();
		var ownSlotInfo = Singleton<CoopManager>.I.GetMySlotInfo();

        // The enemy total is kept in the public eSumPower field, while the own total is only
        // displayed.
        eSumPower = battleController.GetSumPower(enemySlotInfo.userInfo.id);
		int onwSumPower = battleController.GetSumPower(ownSlotInfo.userInfo.id);

		m_MyName.text = ownSlotInfo.userInfo.nm;
		// Rank shows the slot's lv, so lv 12 becomes "Rank. 12".
		m_MyRank.text = "Rank. " + ownSlotInfo.userInfo.lv;
		// Win counts come from consecutiveVictories in the passed statuses, not from the slot
		// info.
		m_MyWinCount.text = ownPvPStatus.consecutiveVictories.ToString();
		m_MySumPower.text = onwSumPower.ToString();

        m_EnemyName.text = enemySlotInfo.userInfo.nm;
        m_EnemyRank.text = "Rank. " + enemySlotInfo.userInfo.lv;
        m_EnemyWinCount.text = enemyPvPStatus.consecutiveVictories.ToString();
        m_EnemySumPower.text = eSumPower.ToString();

		// Each texture key is the BustUP type string, a colon and the character id, applied to
		// both the renderer and its first child.
		string type = AstHelper.ToStringCharactersType(AstHelper.CharactersType.BustUP);
		Singleton<BattlePackTextureManager>.I.SetTexture(type + ":" + ownCIId, m_PlayerCharaBustUp.gameObject);
		Singleton<BattlePackTextureManager>.I.SetTexture(type + ":" + ownCIId, m_PlayerCharaBustUp.gameObject.transform.GetChild(0).gameObject);
		Singleton<BattlePackTextureManager>.I.SetTexture(type + ":" + enemyCIId, m_EnemyCharaBustUp.gameObject);
		Singleton<BattlePackTextureManager>.I.SetTexture(type + ":" + enemyCIId, m_EnemyCharaBustUp.gameObject.transform.GetChild(0).gameObject);
    }

	public override void OnStart()
    {
		Singleton<BattleController>.I.BattleStartCameraMove();
        gameObject.SetActive(true);
		// Names are passed through AutoResizeTextMesh after the object is activated.
		m_MyName.GetComponent<AutoResizeTextMesh>().SetText(m_MyName.text);
		m_EnemyName.GetComponent<AutoResizeTextMesh>().SetText(m_EnemyName.text);

		App.PlaySound("BATTLE_BOSS_APPEAR_EFFECT");
    }
    public override void OnEnd()
    {
		// Unlike the base OnEnd, this always hides the object, whatever dontHideOnEnd says.
		Singleton<BattleController>.I.BattleStartCameraStop();
        gameObject.SetActive(false);
    }

	#endregion
}
}
