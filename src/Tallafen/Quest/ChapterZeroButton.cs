/*
 * Shows a button that, after a yes/no confirmation, plays a fixed sequence of chapter-zero
 * episodes one after another and then returns to the chapter list. Selecting it while the chapter
 * list is visible opens the dialog; Yes hides the list and starts playback. Playback sets the
 * static isChapter0 flag, stops the BGM and walks m_EpisodeNoList, with each episode's completion
 * callback starting the next one. When the last episode ends, the quest list switches back to the
 * chapter list, and 2 s later the header, footer and quest BGM are restored.
 */
using UnityEngine;
using Tallafen.Episode;
using Tallafen.Common;
using System.Collections.Generic;
using System;

namespace Tallafen.Quest
{
public class ChapterZeroButton : QuestObjectBase, IQuestButton {
    /// <summary>
    /// Static and shared across instances; CallBackAnimation sets it to true and nothing in this
    /// class sets it back.
    /// </summary>
    public static bool isChapter0 = false;
    public QuestController.ChapterInfo m_ChapterInfo;
    private UiController m_UiController;
    private EpisodeController m_EpisodeController;
    /// <summary>
    /// Filled with episode numbers 2 through 7 by Init, so Init must run before playback starts.
    /// </summary>
    private List<int> m_EpisodeNoList;

    public void Init( QuestController.ChapterInfo chapterInfo, ViewBase<QuestController> view ) {
        m_ChapterInfo = chapterInfo;

        Init( view );

        m_UiController = UiController.GetInstance();
        m_EpisodeNoList = new List<int>();
        SetEpisodeNoInChapter0();
    }

    /// <summary>
    /// 選択した時
    /// </summary>
    protected override void OnSelect()
    {
        if ( !animation.IsPlaying( ButtonAnimationName.Default.ToString() ) )
        {
            if ( dex.Controller.QuestListView.GetChapterListController().isVisible )
            {
                App.PlaySound( "SELECT", 1f, false );

                // Only Yes acts; No closes the dialog with nothing else done.
                PopupDialog.I.OpenYesNo ("第0章のエピソードを再生しますか?", (PopupDialog.ButtonType bType) => {
                    switch(bType){
                    case PopupDialog.ButtonType.Yes:
                        dex.Controller.QuestListView.GetChapterListController().Hide();
                        CallBackAnimation();
                        break;

                    case PopupDialog.ButtonType.No:
                        break;
                    }
                    return;
                });
            }
        }
    }

	/// <summary>
	/// 第0章のエピソードを順に再生する
	/// </summary>
	public void CallBackAnimation()
	{
		isChapter0 = true;

		// Every episode in the sequence is played with this same section number.
		int sectionNo = 99997;

		App.StopBgm();

        PlayRecursively( sectionNo, 0 );

	}

	private void RemakeEpisodeController()
	{
		// The controller is instantiated from the Resources prefab only once and reused for every
		// later episode.
		if( m_EpisodeController == null ){
			GameObject prefab = (GameObject)Resources.Load( "prefabs/EpisodeController" );
			GameObject go = (GameObject)GameObject.Instantiate( prefab );
			m_EpisodeController = go.GetComponent<EpisodeController>();
		}
	}

    private void SetEpisodeNoInChapter0() {
        m_EpisodeNoList.Add( 2 );
        m_EpisodeNoList.Add( 3 );
        m_EpisodeNoList.Add( 4 );
        m_EpisodeNoList.Add( 5 );
        m_EpisodeNoList.Add( 6 );
        m_EpisodeNoList.Add( 7 );
    }

    private void PlayRecursively( int sectionId, int listIndex )
    {
        RemakeEpisodeController();
        // Each completion callback advances the index. With six entries, indices 0 to 5 play;
        // after index 5 ends, listIndex becomes 6, which is ≥ 6, so the return path runs.
        m_EpisodeController.PlayWithFade(sectionId, m_EpisodeNoList[listIndex], false, false, true, false, () => {
            listIndex++;
            if(listIndex >= m_EpisodeNoList.Count){
                IQuestList questList = (IQuestList)dex.gameObject.GetComponent( typeof( IQuestList ) );
                questList.GetChapterListController().isToNext = true;
                questList.GetStoryListController().isFromPrev = true;
                Util.SetTimeout( () => {
                    questList.ChangeStateToChapterList();
                    m_UiController.SetHeaderVisible( true );
                    m_UiController.SetFooterVisible( true );
                    dex.Controller.PlayQuestBgm();
                }, 2f);
                return;
            }
            // The next episode starts from inside the previous episode's completion callback.
            PlayRecursively( sectionId, listIndex );
        });
    }

	public bool IsClear()
	{
		return false;
	}
}
}
