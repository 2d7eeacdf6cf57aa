/*
 * Shows a signboard button that cycles the quest difficulty from 1 up to a maximum the user can
 * play, and redraws its board, label and star sprites for the current level. Init receives the
 * list view, clamps the starting level, sets the sprites and starts a random appeal timer. If only
 * one level exists, Init hides the button and moves the quest title instead. Each tap advances the
 * level with wraparound, reports it to QuestListView and redraws 0.2 s later, while
 * ChangeKanbanLevel sets a level from outside. Update fires a one-shot change trigger after each
 * change and an "Appeal" trigger when the timer runs out while the animator is idle.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Tallafen.Quest
{
	public class ChangeDifficultyButton : MonoBehaviour
	{
        // 看板
        [SerializeField]
        private SpriteRenderer m_Kanban;
        // 看板の星
        [SerializeField]
        private List<SpriteRenderer> m_StarList;
        // 看板の星（絶級用）
        [SerializeField]
        private List<SpriteRenderer> m_AmazingStarList;
        // 看板の文字
        [SerializeField]
        private SpriteRenderer m_Font;
        // 「○難度」みたいな文字
        [SerializeField]
        private SpriteRenderer m_Nanido;

        /// <summary>
        /// Although serialized, Init overwrites this with GetComponent&lt;Animator&gt;(), so Update
        /// drives the Animator on this same object.
        /// </summary>
        [SerializeField]
        private Animator m_Animator;

        // 看板のスプライトリスト（インデックス0が1難度）
        [SerializeField]
        private List<Sprite> m_KanbanSpriteList;
        // 難度文字のスプライトリスト（インデックス0が1難度）
        [SerializeField]
        private List<Sprite> m_FontSpriteList;
        // 難度星のスプライトリスト（インデックス0が星がある状態、1がなし、2が絶級星）
        [SerializeField]
        private List<Sprite> m_StarSpriteList;

        // 解放エフェクト
        [SerializeField]
        private GameObject m_UnlockEffectPrefab;
        /// <summary>
        /// The live unlock-effect instance; ShowUnlockEffect destroys any existing one before
        /// spawning another, so only one is kept in this field.
        /// </summary>
        private GameObject m_UnlockEffect;
        // 解放エフェクト終了時にコールされる
        private System.Action m_EndCallback;

        /// <summary>
        /// Set only by Init, after the single-level early return; OnTouch calls ChangeLevel on it,
        /// so a tap before a full Init would hit a null reference.
        /// </summary>
        private QuestListView m_QuestListView;
        // 現在選択している難度
        private int m_Level;
        /// <summary>
        /// Levels are 1-based; SetImage turns a level into a sprite-list index by subtracting one.
        /// </summary>
        private readonly int LEVEL_MIN = 1;     // 最低難度
        // ユーザーがプレイ出来る最大難度（QuestListViewから渡す）
        private int USER_PLAYABLE_LEVEL_MAX;

        // アピールを出すまでの残り時間
        private float m_Timer;
        // アピールアニメーションを流すインターバルの乱数の範囲
        private readonly float APPEAL_INTERVAL_MIN = 15; // 秒
        /// <summary>
        /// SetTimer draws each appeal delay from this range, so an appeal comes 15 to 30 seconds
        /// after the last reset.
        /// </summary>
        private readonly float APPEAL_INTERBAL_MAX = 30; // 秒

        /// <summary>
        /// One-shot request read and cleared by the next Update, which then fires the
        /// difficulty-change animator trigger.
        /// </summary>
        private bool m_IsAnim;
        /// <summary>
        /// When true, OnAppearStar plays no sound.
        /// </summary>
        private bool m_IsStoryClear;

#region callbacks
        // 待機状態に使うhash値
        static int AnimatorIdleState = Animator.StringToHash("Base Layer.Idle");

        /// <summary>
        /// 選択している難易度を取得する
        /// </summary>
        /// <value>The selected level.</value>
        public int SelectedLevel
        {
            get { return m_Level; }
        }
#endregion

#region publics

        /// <summary>
        /// 初期化する
        /// </summary>
        public void Init( QuestListView listView, int level, int userPlayableMaxLevel, bool isAnim, bool isStoryClear )
        {
            // The maximum is stored before the early return, so it is kept even when the button
            // ends up hidden.
            USER_PLAYABLE_LEVEL_MAX = userPlayableMaxLevel;
            
            // レベルが1しかない場合は「なんどを変えます」ボタンを非表示にする
            if( USER_PLAYABLE_LEVEL_MAX == 1 )
            {
                // With one level, the button is deactivated and the rest of Init is skipped, so
                // m_Level, the sprites and m_QuestListView stay unset. The quest title, found two
                // parents up, moves to local Y 440 instead of 340.
                gameObject.SetActive( false );
                Tallafen.Common.TransformWrapper.SetLocalPositionY( base.transform.parent.parent.FindChild("MapField/QuestTitle").transform, 440.0f );
                return;
            }
            else
            {
                gameObject.SetActive( true );
                Tallafen.Common.TransformWrapper.SetLocalPositionY( base.transform.parent.parent.FindChild("MapField/QuestTitle").transform, 340.0f );
            }

            
            // The Animator is fetched here because the one-level branch above returns without
            // needing it.
            m_Animator = GetComponent<Animator>();

            m_QuestListView = listView;
            // 引数チェック
            if( level < LEVEL_MIN )
            {
                // Clamp example: with a maximum of 3, a requested level of 0 becomes 1 and a level
                // of 5 becomes 3.
                level = LEVEL_MIN;
            }
            else if( level > USER_PLAYABLE_LEVEL_MAX )
            {
                level = USER_PLAYABLE_LEVEL_MAX;
            }
            // レベルをセットしてImageをセット
            m_Level = level;
            // SetImage indexes the sprite lists with the level, so it runs only after the clamp
            // above.
            SetImage();
        
            // アピールタイマーをセット
            SetTimer();

            if( isAnim )
            {
                // アニメさせる場合は色を透明にして少し後に不透明に戻す
                SetAlpaColor( 0f );
                // Fade-in: all sprites go transparent at once and become opaque again 0.2 s later
                // via Util.SetTimeout.
                Util.SetTimeout( () => { SetAlpaColor( 1f ); }, 0.2f );
            }
            else
            {
                // アニメしない場合はそのまま表示
                SetAlpaColor( 1f );
            }
            // Setting the flag lets the next Update fire the change animation; when it is false,
            // no trigger is fired.
            m_IsAnim = isAnim;
            m_IsStoryClear = isStoryClear;
        }

        /// <summary>
        /// Keeps each renderer's RGB and replaces only alpha, across the board, label, difficulty
        /// text and both star lists.
        /// </summary>
        private void SetAlpaColor( float alpha )
        {
            // 各スプライトの透明度を変更する
            m_Font.color = new Color ( m_Font.color.r, m_Font.color.g, m_Font.color.b, alpha );
            m_Kanban.color = new Color ( m_Kanban.color.r, m_Kanban.color.g, m_Kanban.color.b, alpha );
            m_Nanido.color = new Color ( m_Nanido.color.r, m_Nanido.color.g, m_Nanido.color.b, alpha );

            foreach( var star in m_AmazingStarList )
            {
                star.color = new Color ( star.color.r, star.color.g, star.color.b, alpha );
            }
            foreach( var star in m_StarList )
            {
                star.color = new Color ( star.color.r, star.color.g, star.color.b, alpha );
            }    
        }

        public void OnTouch()
        {
            App.PlaySound("QUEST_MAP_LEVEL_CHANGE", 1f, false);
            // The level is advanced before ChangeLevel, so the list view receives the new value.
            SetNextLevel();
            m_QuestListView.ChangeLevel( m_Level );
            // The sprites keep showing the old level for 0.2 s before SetImage swaps them, while
            // the change trigger fires on the next Update.
            Util.SetTimeout( () => { SetImage(); }, 0.2f );
            SetTimer();
            m_IsAnim = true;
        }
#endregion
        private void SetNextLevel()
        {
            // Wraparound example: with a maximum of 3, taps go 1 → 2 → 3 → 1.
            m_Level++;

            if( m_Level > USER_PLAYABLE_LEVEL_MAX )
            {
                m_Level = LEVEL_MIN;
            }
        }

        /// <summary>
        /// 難度・看板の星・看板の文字など、難度に応じて切り替わる画像を合わせてセットする
        /// </summary>
        public void SetImage()
        {
            // Level 1 maps to index 0, so the board and label sprite lists need at least as many
            // entries as the highest level used.
            int index = m_Level - 1;

            m_Kanban.sprite = m_KanbanSpriteList[ index ];
            m_Font.sprite = m_FontSpriteList[ index ];

            // 絶級であるかどうか
            if( m_Level == 4 )
            {
                // リストのStarを調べてスプライトを差し替える
                for( int i = 0; i<m_AmazingStarList.Count; i++ )
                {
                    // Level 4 puts the third star sprite on every amazing-star renderer.
                    m_AmazingStarList[i].sprite = m_StarSpriteList[ 2 ];
                }

                for( int j = 0; j<m_StarList.Count; j++ )
                {
                    // In the level-4 case, the ordinary star renderers are left without a sprite.
                    m_StarList[j].sprite = null;
                }
            }
            else
            {
                // リストのStarを調べてスプライトを差し替える
                for( int i = 0; i<m_AmazingStarList.Count; i++ )
                {
                    // For every other level, the amazing-star renderers are emptied.
                    m_AmazingStarList[i].sprite = null;
                }

                for( int j = 0; j<m_StarList.Count; j++ )
                {
                    // インデックスは0開始なので、難度数未満なら星ありにする
                    if( j < m_Level )
                    {
                        // Example: at level 2 with four star renderers, j = 0 and 1 get the filled
                        // sprite [0], and j = 2 and 3 get the empty sprite [1].
                        m_StarList[j].sprite = m_StarSpriteList[ 0 ];
                    }
                    else
                    {
                        m_StarList[j].sprite = m_StarSpriteList[ 1 ];
                    }
                }
            }
        }

        /// <summary>
        /// Plays the star sound only for stars at or below the current level, and only when the
        /// story is not cleared. Example: with m_Level 2, calls with 1, 2 and 3 give sound for 1
        /// and 2.
        /// </summary>
        public void OnAppearStar( int level )
        {
            // クリアしてない場合は音出す
            if( level <= m_Level && !m_IsStoryClear )
            {
                App.PlaySound( "QUEST_MAP_LEVEL_STAR", 1.0f, false );
            }
        }

        void Update()
        {
            if( m_IsAnim )
            {
                m_IsAnim = false;
                // 絶級かどうか
                if( m_Level == 4 )
                {
                    // Level 4 uses its own trigger; every other level shares "ChangeDifficulty".
                    m_Animator.SetTrigger( "ChangeDifficultyAmazing" );
                }
                else
                {
                    m_Animator.SetTrigger( "ChangeDifficulty" );
                }
            }
            // The countdown runs every frame, including during change animations.
            m_Timer -= Time.deltaTime;

            if( m_Timer > 0.0f )
            {
                return;
            }

            // 待機状態のときだけアピールする
            if( m_Animator.GetCurrentAnimatorStateInfo( 0 ).nameHash != AnimatorIdleState )
            {
                return;
            }

            m_Animator.SetTrigger( "Appeal" );
            SetTimer();
        }

        /// <summary>
        /// アピールまでの時間をランダムでセットする
        /// </summary>
        private void SetTimer()
        {
            // Uses the float overload of Random.Range, giving a delay between 15 and 30 seconds.
            m_Timer = UnityEngine.Random.Range( APPEAL_INTERVAL_MIN, APPEAL_INTERBAL_MAX );
        }

        /// <summary>
        /// 看板の難度を変更する
        /// </summary>
        public void ChangeKanbanLevel( int level, bool isAnim, float waitTime = 0.2f )
        {
            // Unlike Init, no clamp is applied here, so callers must pass a level the sprite lists
            // can index.
            m_Level = level;
            SetImage();
            SetTimer();

            if( isAnim )
            {
                SetAlpaColor( 0f );
                // The waitTime default of 0.2 s matches the fade delay Init uses.
                Util.SetTimeout( () => { SetAlpaColor( 1f ); }, waitTime );
            }
            else
            {
                SetAlpaColor( 1f );
            }
            m_IsAnim = isAnim;
        }

        /// <summary>
        /// 解放エフェクトを表示する
        /// </summary>
        public void ShowUnlockEffect( System.Action endCallback )
        {
            // Stored in a field, so a later call replaces the callback that the pending timeout
            // will invoke.
            m_EndCallback = endCallback;

            // Any previous effect is destroyed first, so repeated calls don't stack effects.
            if( m_UnlockEffect != null )
            {
                Destroy( m_UnlockEffect );
                m_UnlockEffect = null;
            }

            m_UnlockEffect = Instantiate( m_UnlockEffectPrefab ) as GameObject;
            // The effect is parented beside the button, at a fixed local offset and a 270° X
            // rotation.
            m_UnlockEffect.transform.parent = base.transform.parent;
            m_UnlockEffect.transform.localPosition = new Vector3( 200.0f, 220.0f, -20.0f );
            m_UnlockEffect.transform.localRotation = Quaternion.Euler( 270.0f, 0.0f, 0.0f );
            m_UnlockEffect.SetActive( true );

            App.PlaySound( "QUEST_MAP_BUTTON_UNLOCK", 1f, false );

            // After 1.5 s the effect held in the field is hidden and destroyed, the field is
            // cleared, and the stored callback runs if it is not null.
            Util.SetTimeout( 1.5f, () =>
            {
                m_UnlockEffect.SetActive( false );
                Destroy( m_UnlockEffect );
                m_UnlockEffect = null;

                if( m_EndCallback != null )
                {
                    m_EndCallback();
                }
            });
        }
	}
}
