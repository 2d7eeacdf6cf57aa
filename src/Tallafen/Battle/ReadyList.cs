/*
 * Manages the sortie lineup of unit thumbnails placed into child frames named "1" to "N". Init
 * gives every unit a slot number, compacts the numbers to 1, 2, 3… and creates a ReadyCharaThumb
 * per cached frame. m_readyCharas maps each slot number to its thumb. While dragging, thumbs
 * register overlaps in m_currentReadyTriggers; on release, ChangeRegularList swaps with the
 * closest one and raises OnPositionChanged. Slots up to RegularCount are the regular members.
 * ChangeUnitDataAll and GetStartNums express the layout as slot numbers ordered by unit id.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Tallafen.Battle
{
	public class ReadyList : MonoBehaviour
	{
		[SerializeField]
		protected ReadyCharaThumb m_prefabCharaThumb;
		[SerializeField]
		protected Dictionary<int, ReadyCharaThumb> m_readyCharas = new Dictionary<int, ReadyCharaThumb>();
		/// <summary>
		/// Keyed by the overlapped thumb's slot number, so registering the same slot twice
		/// overwrites rather than duplicates.
		/// </summary>
		protected Dictionary<int, ReadyCharaThumb> m_currentReadyTriggers = new Dictionary<int, ReadyCharaThumb>();
		public event System.Action<int, int> OnPositionChanged;

		protected int m_RegularCount = 5;
		protected int m_ReadyCharaCount = 8;
		public int RegularCount {
			get { return m_RegularCount; }
		}

		private bool m_isUseSe;

		public virtual void Init(List<Unit> units, int regularCount, int readyCharaCount, int playerNum = 1, bool useSe = true)
		{
			m_isUseSe = useSe;

			// Destroys old thumbs and empties the frame cache before the counts change.
			Clear();

			m_RegularCount = regularCount;
			m_ReadyCharaCount = readyCharaCount;

			CachedUnitFrames();

			// Free slot numbers start as 1..m_ReadyCharaCount, for example 1 to 8.
			List<int> standbyNums = new List<int>();
			for (int i = 0; i < m_ReadyCharaCount; i++) {
				int num = i + 1;
				standbyNums.Add(num);
			}
			
			// Slots already claimed by units with a positive startNum are removed, and units with
			// 0 take the lowest free number in turn. Example: with a count of 4 and startNums 2,
			// 0, 0, the free list is [1, 3, 4], so the zeros get 1 and then 3. There must be at
			// least as many free numbers as zero-slot units for standbyNums[0] to exist.
			foreach ( var unit in units.Where( u => 0 < u.startNum ) ) {
				standbyNums.Remove( unit.startNum );
			}
			foreach ( var unit in units.Where( u => u.startNum == 0 ) ) {
				unit.startNum = standbyNums[0];
				standbyNums.Remove( unit.startNum );
			}

			// Renumbers in slot order so gaps close. For example, startNums 2 and 5 become 1 and
			// 2.
			int standbyNum = 1;
			// 進撃キャラフレームを作成
			foreach (var unit in units.OrderBy(u => u.startNum))
			{
				unit.startNum = standbyNum;
				CreateCharaThumb(unit);

				standbyNum += 1;
			}

			App.PlaySound("BATTLE_READY_CHARA_CHANGE_SUMMON");
		}

		protected Dictionary<int, Transform> m_CachedUnitWakus = new Dictionary<int, Transform>();
		/// <summary>
		/// Caches one entry per number 1..m_ReadyCharaCount, using the child whose name is that
		/// number.
		/// </summary>
		protected virtual void CachedUnitFrames() {
			m_CachedUnitWakus.Clear();
			Transform parent = this.transform;
			for(int i=0; i<m_ReadyCharaCount; ++i) {
				int num = i+1;
				Transform unitFrame = parent.FindChild(num.ToString());
				m_CachedUnitWakus[num] = unitFrame;
			}
		}

		public void Clear()
		{
			m_CachedUnitWakus.Clear();
			// Enumerated through IDictionary to get DictionaryEntry items.
			foreach (DictionaryEntry r in (IDictionary)m_readyCharas)
			{
				GameObject.Destroy( ((ReadyCharaThumb)r.Value).gameObject );
			}
			m_readyCharas.Clear();
			m_currentReadyTriggers.Clear();
		}

		// 現在重なりを起こしている候補者リストに登録
		public void SetCurrentReadyTrigger(ReadyCharaThumb thumb)
		{
			m_currentReadyTriggers[thumb.unit.startNum] = thumb;
		}

		// 現在重なりを起こしている候補者リストから削除
		public void RemoveCurrentReadyTrigger(ReadyCharaThumb thumb)
		{
			m_currentReadyTriggers.Remove(thumb.unit.startNum);
		}

		// 現在重なりを起こしている候補者リストから全て削除（ドラッグを離したタイミング呼ばれる）
		public void ClearCurrentReadyTriggers()
		{
			m_currentReadyTriggers.Clear();
		}

		// 2つが重なってドラッグを離しきる前に他のキャラと重なっていないか
		// 一番重なりが大きい場所（初めて重なりが起こった順になってしまっていたのを、重なりが大きい順に修正）
		public void ChangeRegularList(ReadyCharaThumb tappedThumb)
		{
			ReadyCharaThumb targetThumb = null;
			float targetDistance = 0f;

			if (m_currentReadyTriggers.Count > 0)
			{
				// 現在重なっているフレームから一番近い場所にあるフレームを検索
				foreach (DictionaryEntry d in (IDictionary)m_currentReadyTriggers)
				{
					ReadyCharaThumb current = (ReadyCharaThumb)d.Value;
					if (targetThumb == null)
					{
						targetThumb = current;
						targetDistance = current.distance;
						continue;
					}
					if (targetDistance > current.distance)
					{
						targetThumb = current;
						targetDistance = current.distance;
					}
				}

				if (targetThumb != null)
				{
					// 近い場所にあったらフレームを交換
					int startNum	= tappedThumb.unit.startNum;
					int destNum	= targetThumb.unit.startNum;
					ChangeThumbPosition(startNum, destNum);
					if(OnPositionChanged != null) {
						// Raised after the swap with (tapped slot, target slot).
						OnPositionChanged((int)startNum, (int)destNum);
					}
					App.PlaySound("BATTLE_READY_CHARA_CHANGE_SUMMON");
				}
				else
				{
					App.PlaySound("SELECT");
				}
			}

			tappedThumb.ChangeState(ReadyCharaThumb.State.Idle);
			m_currentReadyTriggers.Clear();
		}

		// ２つのフレームのキャラを入れ替える
		public void ChangeThumbPosition(int sourceNum, int destNum)
		{
			ReadyCharaThumb tappedThumb		= m_readyCharas[sourceNum];
			Transform tappedParent		= tappedThumb.transform.parent ;
			ReadyCharaThumb targetChara		= m_readyCharas[destNum];
			Transform targetClassParent	= targetChara.transform.parent ;

			// フレームを変更
			tappedThumb.transform.parent = targetClassParent;
			tappedThumb.transform.localScale = Vector3.one;
			tappedThumb.unit.startNum = destNum;

			// 予約リストから削除し、再登録（順序が狂うとデッキを変更した時に正常なキャラが登録できない）
			m_readyCharas[destNum] = tappedThumb;
			tappedThumb.InitializeIdle();

			// フレームを変更
			targetChara.ChangeState(ReadyCharaThumb.State.Tapped);
			targetChara.transform.parent = tappedParent;
			targetChara.transform.localScale = Vector3.one;
			targetChara.unit.startNum = sourceNum;
			targetChara.InitializeIdle();

			// 予約リストから削除し、再登録（順序が狂うとデッキを変更した時に正常なキャラが登録できない）
			m_readyCharas[sourceNum] = targetChara;

			// Status is refreshed only when either slot lies beyond RegularCount. With
			// RegularCount 5, swapping 3 and 7 refreshes; swapping 2 and 4 does not.
			if( (m_RegularCount < sourceNum ) || (m_RegularCount < destNum) )
			{
				tappedThumb.UpdateStatus( tappedThumb.unit );
				targetChara.UpdateStatus( targetChara.unit );
			}
			tappedThumb.Update3DPosition(true);
			targetChara.Update3DPosition(true);
			
			tappedThumb	.ChangeState(ReadyCharaThumb.State.Idle);
			targetChara	.ChangeState(ReadyCharaThumb.State.Idle);
		}


		//!< UnitDataのみを入れ替え
		public void ChangeUnitData(int sourceNum, int destNum)
		{	
			ReadyCharaThumb tappedThumb	= m_readyCharas[sourceNum];
			Transform tappedParent		= tappedThumb.transform.parent ;
			ReadyCharaThumb targetChara	= m_readyCharas[destNum];
			Transform targetClassParent	= targetChara.transform.parent ;

			// フレームを変更
			tappedThumb.transform.localScale = Vector3.one;
			tappedThumb.unit.startNum = destNum;

			// 予約リストから削除し、再登録（順序が狂うとデッキを変更した時に正常なキャラが登録できない）
			m_readyCharas[destNum] = tappedThumb;
			tappedThumb.InitializeIdle();

			// フレームを変更
			targetChara.transform.localScale = Vector3.one;
			targetChara.unit.startNum = sourceNum;
			targetChara.InitializeIdle();

			// 予約リストから削除し、再登録（順序が狂うとデッキを変更した時に正常なキャラが登録できない）
			m_readyCharas[sourceNum] = targetChara;
		}
		
		/// <summary>
		/// 全てのキャラを並び替える
		/// </summary>
		/// <param name="startNums">開始番号</param>
		public void ChangeUnitDataAll(List<int> startNums) {
			List<int> keysList = m_readyCharas.Keys.ToList<int>();
			List<ReadyCharaThumb> charaList = new List<ReadyCharaThumb>();
			
			foreach( int key in keysList ) {
				Unit target = m_readyCharas[key].unit;
				charaList.Add(m_readyCharas[key]);
			}
			
			// Thumbs are ordered by unit.id, and the i-th lowest id gets startNums[i]. Example:
			// ids 10, 4, 7 with [3, 1, 2] give id 4 → 3, id 7 → 1, id 10 → 2. startNums needs one
			// distinct value per thumb, because Dictionary.Add rejects duplicates.
			charaList = charaList.OrderBy(rc => rc.unit.id).ToList<ReadyCharaThumb>();
			
			Dictionary<int, ReadyCharaThumb> dictionary = new Dictionary<int, ReadyCharaThumb>();
			foreach( ReadyCharaThumb thumb in charaList ) {
				int index = charaList.IndexOf(thumb);
				
				thumb.transform.localScale = Vector3.one;
				thumb.unit.startNum = startNums[index];
				thumb.InitializeIdle();
				
				dictionary.Add(startNums[index], thumb);
			}
			
			// The old dictionary is replaced, so its keys now follow the new startNums.
			m_readyCharas = dictionary;
		}
		
		/// <summary>
		/// 全てのキャラの番号を取得
		/// </summary>
		/// <returns>全てのキャラの番号</returns>
		public List<int> GetStartNums() {
			List<int> keysList = m_readyCharas.Keys.ToList<int>();
			List<ReadyCharaThumb> charaList = new List<ReadyCharaThumb>();
			List<int> startNums = new List<int>();
			
			foreach( int key in keysList ) {
				charaList.Add(m_readyCharas[key]);
			}
			
			// Uses the same unit.id order as ChangeUnitDataAll, so passing this list back restores
			// the current layout.
			charaList = charaList.OrderBy(rc => rc.unit.id).ToList<ReadyCharaThumb>();
			
			foreach( ReadyCharaThumb thumb in charaList ) {
				Unit target = thumb.unit;
				startNums.Add(target.startNum);
			}
			
			return startNums;
		}

		// charaFrameにキャラクター作成
		protected void CreateCharaThumb(Unit unit)
		{
			// A unit whose slot has no cached frame gets no thumb and no dictionary entry.
			if( m_CachedUnitWakus.ContainsKey(unit.startNum) ) {
				ReadyCharaThumb thumb = (ReadyCharaThumb)Instantiate(m_prefabCharaThumb);

				Transform chara = m_CachedUnitWakus[unit.startNum];
				thumb.transform.transform.parent = chara;
				thumb.transform.localScale = Vector3.one;
				
				thumb.name = unit.unitName;
				thumb.Init(unit, this);

				// The button's sound setting is touched only when sound effects are turned off.
				if (!m_isUseSe) {
					BattleUIButton btn = thumb.gameObject.GetComponent<BattleUIButton>();
					btn.UseSe = m_isUseSe;
				}

				m_readyCharas.Add(unit.startNum, thumb);
			} else {
				// そのスロットが開いていない
			}
		}
		
		// 出撃開始ボタン用
		public void AppearMotionAll()
		{
			foreach (DictionaryEntry d in (IDictionary)m_readyCharas)
			{
				ReadyCharaThumb thumb = (ReadyCharaThumb)d.Value;
				// Only units in regular slots (startNum ≤ RegularCount) play the sortie
				// appearance.
				if ( thumb.unit != null && thumb.unit.startNum <= this.RegularCount )
				{
					thumb.unit.AppearForSortie();
				}
			}
		}

		public void UpdatePositions() {
			foreach(var thumb in m_readyCharas.Values) {
				// Passes false here, whereas swaps pass true.
				thumb.Update3DPosition(false);
			}
		}

		public void EndDisplay() {
			foreach(var thumb in m_readyCharas.Values) {
				thumb.EndDisplay();
			}
		}
	}
}
