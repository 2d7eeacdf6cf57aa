/*
 * Base component that periodically broadcasts a model built by a subclass. Start launches a
 * coroutine that checks whether the web socket is connected. If so, it asks CreateCoopEvent for a
 * model and sends any non-null one through CoopManager with its runtime type. It then waits the
 * interval and repeats indefinitely.
 */
using UnityEngine;
using System.Collections;

namespace Tallafen.Coop
{
	// コープモデルを生成するクラス。
	public abstract class CoopEventEmitter : MonoBehaviour {

		/// <summary>
		/// Set in OnEnable, which Unity calls before Start, so it is ready when CreateCoopEvent
		/// runs.
		/// </summary>
		protected CoopObjectAbstract owner;

		// 発信間隔の初期値（秒）
		private const float DEFAULT_EMISSION_INTERVAL = 10f;
		[SerializeField]
		float emissionInterval = DEFAULT_EMISSION_INTERVAL;

		// ------------------------------------------------------
		// property

		// 発信間隔
		public float EmissionInterval {
			get {
				return this.emissionInterval;
			}
			set {
				emissionInterval = value;	
			}
		}

		// ------------------------------------------------------

		// 実装クラスはCoop_Model_Baseを継承したクラスを返す。
		protected abstract Coop_Model_Base CreateCoopEvent( );

		IEnumerator EmitCoopEvent( float interval )
		{

			while( true ) {

				if( Singleton<ValnetixWebSocket>.I.IsConnected() )
				{
					// Exceptions from creating or sending are discarded; the loop still waits and
					// tries again next round.
					try {
						// 空のモデルを生成し、利用者にEventを設定させる。
						Coop_Model_Base model = CreateCoopEvent();

						if( model != null )
						{
							Singleton<CoopManager>.I.SendBroadcast(
								model,
								model.GetType(),
								false,
								null
							);
						}
					} catch( System.Exception ) {
						// 送る情報が無いときは無視。
					}
				}
				yield return new WaitForSeconds( interval );
			}
		}

		void OnEnable()
		{
			owner = this.GetComponent<CoopObjectAbstract>();
		}

		// Use this for initialization
		void Start () {
			// The interval is passed by value, so changing EmissionInterval later does not alter a
			// loop that is already running.
			StartCoroutine( EmitCoopEvent( emissionInterval ) );
		}
	}
}
