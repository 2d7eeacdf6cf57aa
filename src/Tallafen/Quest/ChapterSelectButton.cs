/*
 * Shows a chapter tile in the chapter list. Init fills it from a ChapterInfo: it loads the
 * episode-board sprite for the chapter, toggles the New and in-preparation markers, and shows the
 * stage-clear percentage in one of two text meshes depending on whether it reached 100. A chapter
 * still being built is tinted grey, its BoxCollider2D is disabled and both percentage texts are
 * hidden. Selecting the tile while the chapter list is visible hides that list and switches the
 * quest list to the story list for this chapter. The New icon's animator can be paused and
 * resumed.
 */
using UnityEngine;

namespace Tallafen.Quest
{
    public class ChapterSelectButton : QuestObjectBase, IQuestButton
    {
        public QuestController.ChapterInfo m_ChapterInfo;

        [SerializeField]
        private TextMesh m_Title;
        [SerializeField]
        private TextMesh m_ChapterNum;
        [SerializeField]
        private GameObject m_New;
        [SerializeField]
        private TextMesh m_PercentNum;                       // 進捗率（クリア前）     
        [SerializeField]
        private TextMesh m_PercentCompleteNum;               // 進捗率（クリア後）
        [SerializeField]
        private SpriteRenderer m_ClearPercentWaku;           // 枠                
        [SerializeField]
        private GameObject m_BeingBuilt;                     // 準備中.

        /// <summary>
        /// Assigned only in the not-being-built branch of Init, so it stays 0 for chapters under
        /// preparation.
        /// </summary>
        private int m_StageClearP;

        public int StageClearP
        {
            get { return m_StageClearP; }
        }

        public void Init( QuestController.ChapterInfo chapterInfo, ViewBase<QuestController> view )
        {
            m_ChapterInfo = chapterInfo;

            // 章数・話数の表示をクリア
            m_Title.text = string.Empty;
            m_ChapterNum.text = string.Empty;

            Init( view );

            var sprite = GetComponent<SpriteRenderer>();
            // The sprite name is built from the chapter id; for example, chapterId 3 loads
            // "episode3".
            sprite.sprite = AstHelper.LoadFromEpisodeBoardAsSprite( Ast.EpisodeBoard, 1, "episode" + chapterInfo.chapterId );

            m_New.gameObject.SetActive( m_ChapterInfo.isNew );

            m_BeingBuilt.gameObject.SetActive(m_ChapterInfo.isBeingBuilt);

            if( !m_ChapterInfo.isBeingBuilt )
            {
                m_StageClearP = m_ChapterInfo.stageClearP;

                // クリアしていたら進捗度をn％完了にする
                if( m_ChapterInfo.stageClearP >= 100 )
                {
                    // A chapter at or above 100 shows the completed text mesh instead of the
                    // in-progress one.
                    m_PercentNum.gameObject.SetActive( false );
                    m_PercentCompleteNum.gameObject.SetActive( true );

                    // Caps the displayed value; for example, a stageClearP of 120 shows "100".
                    int completeNum = Mathf.Min(m_ChapterInfo.stageClearP, 100);

                    m_PercentCompleteNum.text = completeNum.ToString();
                }
                else
                {
                    m_PercentNum.gameObject.SetActive( true );
                    m_PercentCompleteNum.gameObject.SetActive( false );

                    // Below 100, the raw value is shown as is, for example "45".
                    m_PercentNum.text = m_ChapterInfo.stageClearP.ToString();
                }
            }
            else
            {
                // The three-argument Color constructor leaves alpha at 1, so the tile is
                // half-bright grey but fully opaque.
                GetComponent<SpriteRenderer>().color = new Color(0.5f, 0.5f, 0.5f);
                GetComponent<BoxCollider2D>().enabled = false;

                m_PercentNum.gameObject.SetActive(false);
                m_PercentCompleteNum.gameObject.SetActive(false);

                m_PercentNum.text = string.Empty;
                // The percentage frame loses its sprite, so no frame is drawn for a chapter being
                // built.
                m_ClearPercentWaku.sprite = null;
            }
        }


        /// <summary>
        /// ボタンを選択したときに発動する
        /// </summary>
        protected override void OnSelect()
        {
            // Taps are ignored while the default button animation plays, or when the chapter list
            // is not visible.
            if( !animation.IsPlaying( ButtonAnimationName.Default.ToString() ) )
            {
                if( dex.Controller.QuestListView.GetChapterListController().isVisible )
                {
                    App.PlaySound( "SELECT", 1.0f, false );
                    dex.Controller.QuestListView.GetChapterListController().Hide();
                    CallBackAnimation();
                }
            }
        }


        /// <summary>
        /// あるボタンを押したときに発動する
        /// </summary>
        public void CallBackAnimation()
        {
            // The IQuestList component on the owning view's object gets both transition flags set
            // before ChangeStateToStoryList receives this chapter's id and false.
            IQuestList questList = (IQuestList)dex.gameObject.GetComponent( typeof( IQuestList ) );
            questList.GetChapterListController().isToNext = true;
            questList.GetStoryListController().isFromPrev = true;

            questList.ChangeStateToStoryList( m_ChapterInfo.chapterId, false );
        }

        public bool IsClear()
        {
            // Always false.
            return false;
        }


        /// <summary>
        /// 自動で更新するNewアイコンのアニメーションを再開
        /// </summary>
        public void StartAutoNewAnim()
        {
            // Resume and pause act only when the New icon is active and has an Animator; otherwise
            // they do nothing.
            if( m_New.gameObject.activeSelf )
            {
                Animator animatorNew = m_New.transform.GetComponent<Animator>();
                if( animatorNew != null )
                {
                    if( !animatorNew.enabled )
                    {
                        animatorNew.enabled = true;
                    }
                }
            }
        }


        /// <summary>
        /// 自動で更新するNewアイコンのアニメーションを停止
        /// </summary>
        public void StopAutoNewAnim()
        {
            if( m_New.gameObject.activeSelf )
            {
                Animator animatorNew = m_New.transform.GetComponent<Animator>();
                if( animatorNew != null )
                {
                    if( animatorNew.enabled )
                    {
                        animatorNew.enabled = false;
                    }
                }
            }
        }
    }
}
