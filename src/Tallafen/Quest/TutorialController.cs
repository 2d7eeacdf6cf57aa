/*
 * Runs the quest tutorial through a StateManager. On Start it finds the QuestController, reads the
 * current tutorial id from the native scene manager's TutorialManager, registers
 * State_Tutorial_Quest1 and enters QuestTutorial1. It creates EpisodeController instances on
 * demand from a prefab and exposes the latest one. It keeps one reusable tap effect, which
 * ShowTapEffect reparents onto a target transform, gives the target's layer and offsets; OnDestroy
 * destroys it.
 */
using UnityEngine;
using Tallafen.Common;
using Tallafen.Episode;

namespace Tallafen.Quest
{
    /// <summary>
    /// クエストのチュートリアルコントローラ
    /// </summary>
    public class TutorialController : MonoBehaviour
    {
        #region variables
        //  Tapエフェクト.
        public GameObject m_TapEffectPrefab;               // タップエフェクトのプレハブ
        /// <summary>
        /// Created on first use and reused by every ShowTapEffect call.
        /// </summary>
        public GameObject m_CurrentTapEffect;               // 表示中のタップエフェクト.

        // 目前の状態.
        [SerializeField]
        public State m_State = State.Loading;

        //  エピソードコントローラ（Utageスクリプトを使うため）.
        [SerializeField]
        private GameObject m_EpisodeControllerPrefab;       // エピソードコントローラを生成するためのプレハブ
        private EpisodeController m_EpisodeController;

        //  進行中のチュートリアルの種類.
        [SerializeField]
        public State m_TutorialId = State.QuestTutorial1;

        public QuestController m_QuestController;         //  クエストコントローラ

        //  ステートマネージャ.
        protected StateManager<State, TutorialController> m_stateManager = new StateManager<State, TutorialController>();
        #endregion

        //  状態.
        public enum State
        {
            Loading,
            /// <summary>
            /// Start casts the integer tutorial id to State, so the enum values must match the ids
            /// TutorialManager reports.
            /// </summary>
            QuestTutorial1 = 401,
        };
        #region callbacks

        public void ChangeState( State state )
        {
            // State changes are delegated to the StateManager; the state passed must be registered
            // with AddState first.
            m_stateManager.Change(state);
        }


        /// <summary>
        /// 現在の状態を取得する
        /// </summary>
        /// <returns></returns>
        public State GetCurrentStateNo()
        {
            return m_stateManager.CurrentStateNo;
        }


        /// <summary>
        /// EpisodeControllerの取得
        /// </summary>
        /// <value>The episode controller.</value>
        public EpisodeController EpisodeController
        {
            get
            {
                return m_EpisodeController;
            }
        }

        // Awake関数
        private void Awake()
        {
        }

        // Start関数
        public void Start()
        {
            m_QuestController = FindObjectOfType<QuestController>();

            // A positive id overrides the serialized m_TutorialId, while 0 or negative keeps it.
            int tutorialId = Tallafen.Common.UiController.GetInstance().NativeSceneManager.TutorialManager.CurrentTutorialId;
            if( tutorialId > 0 )
            {
                m_TutorialId = (State)tutorialId;
            }

            // Whatever id was read, only QuestTutorial1 is registered and entered.
            m_stateManager.AddState( State.QuestTutorial1, typeof( State_Tutorial_Quest1 ), this );
            ChangeState( State.QuestTutorial1 );
        }


        // Update関数
        private void Update()
        {

        }

        // 破棄されるときの関数
        private void OnDestroy()
        {
            // The effect is parented to other transforms, not to this controller, so it is
            // destroyed here explicitly.
            Destroy( m_CurrentTapEffect );
            m_CurrentTapEffect = null;
        }

        #endregion


        #region public functions
        /// <summary>
        /// EpisodeControllerのインスタンスを作る
        /// </summary>
        public EpisodeController CreateEpisodeController()
        {
            GameObject go = (GameObject)Instantiate( m_EpisodeControllerPrefab );
            // Each call instantiates a new controller and overwrites the field; the
            // EpisodeController property returns the most recent one.
            m_EpisodeController = go.GetComponent<EpisodeController>();
            return m_EpisodeController;
        }

        /// <summary>
        /// 引数で指定された座標にタップエフェクトを出す
        /// </summary>
        public void ShowTapEffect( Transform tran )
        {
            // Shortcut with no vertical offset.
            ShowTapEffect( tran, 0.0f );
        }

        /// <summary>
        /// 引数で指定された座標にタップエフェクトを出す
        /// Y軸調整用引数追加
        /// プレイヤー用 y = 0.16 モンスター用 y = 0.32
        /// </summary>
        public void ShowTapEffect( Transform tran, float y )
        {
            if( m_CurrentTapEffect == null )
            {
                // Instantiated once at the world origin, then moved on every call.
                m_CurrentTapEffect = (GameObject)Instantiate( m_TapEffectPrefab, Vector3.zero, Quaternion.identity );
            }
            
            m_CurrentTapEffect.transform.parent = tran;
            m_CurrentTapEffect.layer = tran.gameObject.layer;
            // The effect's local Z is the target's own localPosition.z minus 1; for example, a
            // target with local z 5 gives the effect local position (0, y, 4).
            m_CurrentTapEffect.transform.localPosition = new Vector3( 0.0f, y, tran.localPosition.z - 1.0f );
            m_CurrentTapEffect.SetActive(true);
        }


        /// <summary>
        /// 引数で指定された座標にタップエフェクトを出す
        /// スケール調整用引数追加
        /// プレイヤー用 y = 0.16 モンスター用 y = 0.32 スケール 0.5
        /// </summary>
        public void ShowTapEffect( Transform tran, float y, float scale )
        {
            if( m_CurrentTapEffect == null )
            {
                m_CurrentTapEffect = (GameObject)Instantiate( m_TapEffectPrefab, Vector3.zero, Quaternion.identity );
            }
            
            m_CurrentTapEffect.transform.parent = tran;
            m_CurrentTapEffect.layer = tran.gameObject.layer;
            m_CurrentTapEffect.transform.localPosition = new Vector3( 0.0f, y, tran.localPosition.z - 1.0f );
            // Only this overload sets a uniform scale; because the effect is reused, the other
            // overloads keep whatever scale was last set.
            m_CurrentTapEffect.transform.localScale = new Vector3(scale, scale, scale);
            m_CurrentTapEffect.SetActive(true);
        }
        #endregion
    }
}
