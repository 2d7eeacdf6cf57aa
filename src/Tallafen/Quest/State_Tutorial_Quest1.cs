/*
 * Walks the player through the first tutorial quest by polling the quest UI every frame and
 * stepping through a fixed sequence of states. Each Enter state finds the buttons now on screen
 * and puts the tap effect on the one the player must press. The mode, chapter and story steps also
 * turn off the colliders of the other buttons. The paired waiting state then polls the
 * QuestController or its QuestListView until the tap has changed the screen, and the back button
 * is hidden at several steps. If the first battle stage is still locked, the flow detours through
 * the episode stage, waiting for its EpisodeController to appear and then disappear.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Quest
{
    public class State_Tutorial_Quest1 : State<TutorialController>
    {

        /// <summary>
        /// Stage ids searched for on the stage list; the episode stage is highlighted only while
        /// the battle stage is still locked.
        /// </summary>
        private const int EPISODE_STAGE_ID = 10101;
        private const int FIRST_BATTLE_STAGE_ID = 10102;


        /// <summary>
        /// Progress through the tutorial, read and advanced by Update each frame. Its default is
        /// TopEnter, the enum's zero value, so the walkthrough starts at the mode select screen.
        /// </summary>
        [SerializeField]
        State CurrentState;

        /// <summary>
        /// No setup on entry; all the work happens in Update, which polls the UI each frame.
        /// </summary>
        public override void OnEnter()
        {

        }

        public override void OnExit()
        {

        }

        /// <summary>
        /// Runs one step per frame. A state either acts once and advances, or returns unchanged
        /// until its condition holds, so a state that finds nothing simply retries on the next
        /// frame.
        /// </summary>
        void Update()
        {
            // The owner's quest controller, which the waiting states use to see which screen is
            // showing.
            QuestController tutorialController = this.Owner.m_QuestController;
            switch (CurrentState)
            {
                case State.TopEnter:
                    {
                        ModeSelectButton[] buttons = (ModeSelectButton[])FindObjectsOfType(typeof(ModeSelectButton));
                        foreach (ModeSelectButton button in buttons)
                        {
                            // Only the button leading to the quest list is highlighted; every
                            // other mode button loses its collider so it cannot be tapped.
                            if (button.ChangeTo == QuestController.State.QUEST_LIST)
                            {
                                Owner.ShowTapEffect(button.transform);
                            }
                            else
                            {
                                button.gameObject.GetComponent<Collider2D>().enabled = false;
                            }
                        }
                        // Unlike the chapter and story steps, this advances even when no mode
                        // buttons were found.
                        CurrentState = State.Top;
                        break;
                    }
                case State.Top:
                    {
                        // Waits for the player's tap to switch the controller to the quest list,
                        // then hides the back button.
                        if (tutorialController.CurrentState() == QuestController.State.QUEST_LIST)
                        {
                            CurrentState = State.ChapterEnter;
                            UiController.GetInstance().SetBackButtonVisible(false);
                        }
                        break;
                    }

                case State.ChapterEnter:
                    {
                        ChapterSelectButton[] buttons = (ChapterSelectButton[])FindObjectsOfType(typeof(ChapterSelectButton));

                        foreach (ChapterSelectButton button in buttons)
                        {
                            // Chapter 1 is the only choice left tappable.
                            if (button.m_ChapterInfo.chapterId == 1)
                            {
                                Owner.ShowTapEffect(button.transform);
                            }
                            else
                            {
                                button.gameObject.GetComponent<Collider2D>().enabled = false;
                            }
                        }
                        // The chapter list may not be built yet; staying in ChapterEnter makes the
                        // next frame search again.
                        if (buttons.Length > 0)
                        {
                            CurrentState = State.Chapter;
                        }
                        break;
                    }
                case State.Chapter:
                    {
                        if (tutorialController.QuestListView.CurrentState() == QuestListView.State.STORY_LIST)
                        {
                            CurrentState = State.StoryEnter;
                            UiController.GetInstance().SetBackButtonVisible(false);
                            // Hides the story list's incentive button, when a StoryListManager
                            // exists, so the player cannot take that path from the story list.
                            StoryListManager storyListManager = (StoryListManager)FindObjectOfType(typeof(StoryListManager));
                            if (storyListManager != null)
                            {
                                storyListManager.transform.FindChild("IncentiveButton").gameObject.SetActive(false);
                            }
                        }
                        break;
                    }

                case State.StoryEnter:
                    {
                        StorySelectButton[] buttons = (StorySelectButton[])FindObjectsOfType(typeof(StorySelectButton));
                        foreach (StorySelectButton button in buttons)
                        {
                            // Story 101 is the only choice left tappable; as with chapters, the
                            // state waits until buttons exist.
                            if (button.m_StoryInfo.storyId == 101)
                            {
                                Owner.ShowTapEffect(button.transform);
                            }
                            else
                            {
                                button.gameObject.GetComponent<Collider2D>().enabled = false;
                            }
                        }
                        if (buttons.Length > 0)
                        {
                            CurrentState = State.Story;
                        }
                        break;
                    }

                case State.Story:
                    {
                        if (tutorialController.QuestListView.CurrentState() == QuestListView.State.STAGE_LIST)
                        {
                            CurrentState = State.StageEnter;
                            UiController.GetInstance().SetBackButtonVisible(false);
                        }
                        break;
                    }

                case State.StageEnter:
                    {
                        StageSelectButton[] buttons = (StageSelectButton[])FindObjectsOfType(typeof(StageSelectButton));
                        // lp is the index in buttons; episodePos and battlePos stay -1 until their
                        // stage id is seen.
                        int lp = 0;
                        int episodePos = -1;
                        int battlePos = -1;
                        foreach (StageSelectButton button in buttons)
                        {
                            if (button.m_StageInfo.stageId == EPISODE_STAGE_ID)
                            {
                                episodePos = lp;
                            }
                            else if (button.m_StageInfo.stageId == FIRST_BATTLE_STAGE_ID)
                            {
                                battlePos = lp;
                            }
                            lp++;
                        }
                        // Nothing happens until both stages are on screen. Battle unlocked:
                        // highlight the battle and go straight to FriendEnter. Battle locked:
                        // highlight the episode and go to Stage to watch for the episode scene.
                        if ((episodePos >= 0) && (battlePos >= 0))
                        {
                            if (buttons[battlePos].m_StageInfo.isLock == false)
                            {
                                Owner.ShowTapEffect(buttons[battlePos].transform, 0f, 1.0f);
                                CurrentState = State.FriendEnter;
                                UiController.GetInstance().SetBackButtonVisible(false);
                            }
                            else
                            {
                                Owner.ShowTapEffect(buttons[episodePos].transform, 0f, 1.0f);
                                CurrentState = State.Stage;
                            }
                        }
                        break;
                    }
                case State.Stage:
                    {
                        // An EpisodeController appearing means the episode has started.
                        Tallafen.Episode.EpisodeController episodeController = FindObjectOfType<Tallafen.Episode.EpisodeController>();
                        if (episodeController != null)
                        {
                            CurrentState = State.PlayEpisode;
                        }
                        break;
                    }
                case State.PlayEpisode:
                    {
                        // Its disappearance means the episode ended; the flow then joins the
                        // unlocked-battle path at FriendEnter.
                        Tallafen.Episode.EpisodeController episodeController = FindObjectOfType<Tallafen.Episode.EpisodeController>();
                        if (episodeController == null)
                        {
                            CurrentState = State.FriendEnter;
                            UiController.GetInstance().SetBackButtonVisible(false);
                        }
                        break;
                    }

                case State.FriendEnter:
                    {
                        FriendSelectButton[] buttons = (FriendSelectButton[])FindObjectsOfType(typeof(FriendSelectButton));
                        foreach (FriendSelectButton button in buttons)
                        {
                            // Only the last button in the returned array gets the tap effect,
                            // offset by -80; an empty array skips the loop.
                            if (buttons[buttons.Length - 1] == button)
                            {
                                Owner.ShowTapEffect(button.transform, -80.0f);
                            }
                        }
                        // When no tap effect is showing, for example because no friend buttons
                        // exist yet, the effect is put on the first battle stage, provided it is
                        // found at an index above zero and is unlocked.
                        if (Owner.m_CurrentTapEffect == null)
                        {
                            StageSelectButton[] stages = (StageSelectButton[])FindObjectsOfType(typeof(StageSelectButton));
                            int lp = 0;
                            int battlePos = 0;
                            foreach (StageSelectButton stage in stages)
                            {
                                if (stage.m_StageInfo.stageId == FIRST_BATTLE_STAGE_ID)
                                {
                                    battlePos = lp;
                                }
                                lp++;
                            }
                            if ((battlePos > 0) && (stages[battlePos].m_StageInfo.isLock == false))
                            {
                                if (Owner.m_CurrentTapEffect == null)
                                {
                                    Owner.ShowTapEffect(stages[battlePos].transform, 0f, 1.0f);
                                }
                            }
                        }
                        // Stays in FriendEnter, repeating the search each frame, until friend
                        // buttons exist.
                        if (buttons.Length > 0)
                        {
                            CurrentState = State.Friend;
                        }
                        break;
                    }
                case State.Friend:
                    {
                        // Waits until the quest list view reaches the PARTY screen.
                        if (tutorialController.QuestListView.CurrentState() == QuestListView.State.PARTY)
                        {
                            CurrentState = State.SortieEnter;
                        }
                        break;
                    }

                case State.SortieEnter:
                    {
                        // Highlights the first GeneralButton found under the PartyManager; until a
                        // PartyManager exists, the state retries each frame.
                        PartyManager partyManager = tutorialController.QuestListView.gameObject.GetComponentInChildren<PartyManager>();
                        if (partyManager != null)
                        {
                            GeneralButton button = partyManager.gameObject.GetComponentInChildren<GeneralButton>();
                            Owner.ShowTapEffect(button.transform);
                            CurrentState = State.Sortie;
                        }
                        break;
                    }
                // Final state: the highlighted button stays as it is and no further steps run.
                case State.Sortie:
                    {
                        //何もしない
                        break;
                    }

            }
        }

        /// <summary>
        /// Steps in the order the tutorial visits them; Stage and PlayEpisode are skipped when the
        /// battle stage is already unlocked.
        /// </summary>
        private enum State
        {
            TopEnter = 0,
            Top = 1,
            ChapterEnter = 2,
            Chapter = 3,
            StoryEnter = 4,
            Story = 5,
            StageEnter = 6,
            Stage = 7,
            PlayEpisode = 8,
            FriendEnter = 9,
            Friend = 10,
            SortieEnter = 11,
            Sortie = 12,
        }
    }
}
