/*
 * A finite state machine that maps state numbers to State components it adds to the owner's
 * GameObject. AddState registers states in order, Next walks that order, and Change exits and
 * disables the current state before enabling and entering the new one. Each state starts out
 * disabled, so its Update does not run until it is entered.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Tallafen
{
	/// <summary>状態管理するクラス（ＦＳＭ）</summary>
	public class StateManager<T_NUMBER, T_OWNER> where T_OWNER : MonoBehaviour
	{
		//状態リスト
		private Dictionary<T_NUMBER, State<T_OWNER> > m_StateList = new Dictionary<T_NUMBER, State<T_OWNER> >();
		
		//追加された順の状態番号
		private List<T_NUMBER> m_StateOrder = new List<T_NUMBER>();

		//現在の状態番号
		private T_NUMBER m_CurrentStateNo;
		public T_NUMBER CurrentStateNo { get { return m_CurrentStateNo; } }

		//最初の状態遷移か？
		private bool m_FirstTransition = true;

		
		
		/// <summary>
		/// 設定された状態番号、クラスの新しい State を追加します
		/// </summary>
		/// <param name="state_no">状態番号</param>
		/// <param name="type">typeof( ステート名 ) を設定してください</param>
		/// <param name="owner">このステートの所有者</param>
		public void AddState( T_NUMBER state_no, Type type, T_OWNER owner )
		{
			//============================
			// State を追加
			//============================
			State<T_OWNER> state = owner.gameObject.AddComponent( type ) as State<T_OWNER>;

			// type must derive from State<T_OWNER>; otherwise the cast gives null and this
			// assignment throws.
			state.Owner = owner;

			//============================
			// State は MonoBehaviour を継承しているので
			// 追加直後は無効状態にし、
			// 遷移した時に有効にする
			//============================
			state.enabled = false;

			//============================
			// 状態リストに State を登録
			//============================
			m_StateList.Add( state_no, state );
			// Insertion order is kept separately because Next relies on it; a repeated state_no
			// makes the Dictionary.Add above throw after the component is already attached.
			m_StateOrder.Add( state_no );
		}

		/// <summary>
		/// 現在の次に追加された状態番号を返す（最初の遷移前は最初の状態、最後の状態ではそのまま）
		/// </summary>
		public T_NUMBER Next()
		{
			// Before the first Change, Next returns the first added state, or the current number
			// when none exist. Example: with A, B and C added, current B gives C, and current C
			// stays C.
			if( m_FirstTransition )
			{
				return m_StateOrder.Count > 0 ? m_StateOrder[ 0 ] : m_CurrentStateNo;
			}
			int index = m_StateOrder.IndexOf( m_CurrentStateNo );
			if( index < 0 || index + 1 >= m_StateOrder.Count )
			{
				return m_CurrentStateNo;
			}
			return m_StateOrder[ index + 1 ];
		}

		
		
		/// <summary>
		/// 状態遷移を行う
		/// </summary>
		/// <param name="state_no">遷移したい状態番号</param>
		public void Change( T_NUMBER state_no )
		{
			//============================
			// 最初の状態遷移の時は特別処理
			//============================
			if( m_FirstTransition == false )
			{
				// The exit step also runs when changing to the same state, so re-entering a state
				// repeats its OnExit and OnEnter.
				if( m_StateList.ContainsKey( m_CurrentStateNo ) )
				{
					//============================
					// ステートリストから現在の State を取得
					//============================
					State<T_OWNER> now_state = m_StateList[ m_CurrentStateNo ];
					if( now_state != null )
					{
						//============================
						// 終了処理
						//============================
						now_state.OnExit();

						//============================
						// もし　MonoBehaviourを継承してクラスは
						// 無効状態にする
						//============================
						now_state.enabled = false;
					}
				}
			}
			m_FirstTransition = false;
			
			
			//============================
			// ステートリストに次の状態番号があるか確認
			//============================
			if( m_StateList.ContainsKey( state_no ) )
			{
				//============================
				// 現在の状態番号
				//============================
				m_CurrentStateNo = state_no;
			
				//============================
				// ステートリストから現在の State を取得
				//============================
				State<T_OWNER> now_state = m_StateList[ m_CurrentStateNo ];
				// If state_no was never added, the old state has already exited and been disabled
				// while CurrentStateNo still names it. Otherwise the new state is enabled before
				// OnEnter runs.
				if( now_state != null )
				{
					//============================
					//もし　MonoBehaviourを継承してクラスは
					//有効状態にする
					//============================
					now_state.enabled = true;

					//============================
					// 開始処理
					//============================
					now_state.OnEnter();
				}
			}
		}
	}
}
