/*
 * Lets the player edit one chat entry by stepping through balloon sprites and picking a line from
 * a server-provided grid, then submitting both. Init fetches the selectable lines and lays out one
 * Line object per entry. Show looks up the chat by its number in the UserChatModelManager cache
 * and preselects its balloon and line. On submit, the chat returned by the server replaces the
 * matching cache entry, and the view returns to the chat select view.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tallafen.Common;

namespace Tallafen.Status {
public class ChatChangeView : MonoBehaviour
{
    MyStatusController m_controller;
    [SerializeField] private Line m_linePrefab;
    private List<Line> m_lineObjects;
    [SerializeField] private GameObject m_lineBox;
    [SerializeField] private List<Sprite> m_balloons;
    /// <summary>
    /// Upper bound for selectBalloonId, set in Init from the size of m_balloons.
    /// </summary>
    private int m_balloonCount;
    [SerializeField] private SpriteRenderer m_selectBalloon;
    [SerializeField] private TextMesh m_selectLine;
    [SerializeField] private GameObject m_prevButton;
    [SerializeField] private GameObject m_nextButton;
    [SerializeField] private GeneralButton m_submitButton;
    [SerializeField] private SlideBalloon m_slideBalloon;
    private int m_chatNo;
    /// <summary>
    /// 1-based, because ShowSelectBalloon reads m_balloons[selectBalloonId - 1].
    /// </summary>
    public int selectBalloonId;
    public int selectLineId;
    /// <summary>
    /// Holds the "lines" array from chat/list; OnTouchLine looks entries up by "id".
    /// </summary>
    public JSONObject m_lineJson;

    private SlideListItemBaseNonCollider    m_SlideItem     = null;
    private PopupDialog                     m_popupdialog   = null;

    public void Init(MyStatusController controller)
    {
	    m_controller = controller;
	    gameObject.SetActive(true);

        // Without this component, Show and Hide skip the slide and only toggle the line box.
        m_SlideItem = (gameObject.transform.FindChild("Frame") as Transform).GetComponent<SlideListItemBaseNonCollider>();
        if( m_SlideItem )
        {
            m_SlideItem.Init( null, m_SlideItem.transform.localPosition, 1, false, true );
        }
        m_lineBox.SetActive(false);
        m_slideBalloon.Init (() => OnTouchPrevButton(), () => OnTouchNextButton());
        // The response arrives later; m_lineObjects stays null until then, and the error handler
        // does nothing.
        HTTP.AjaxRequest("chat/list", null, new WWWJsonResponse(data => {
            m_lineJson = data.GetField("lines");
            int count = 0;
            m_lineObjects = new List<Line>();
            foreach ( JSONObject line in m_lineJson.list ) {
                Line lineObj = Instantiate (m_linePrefab) as Line;
                lineObj.Init (this, line);
                lineObj.transform.parent   = m_lineBox.transform;
                // Lays lines out in three columns 180 apart and rows 80 apart: entry 4 is column
                // 1, row 1, placed at (0, -180).
                lineObj.transform.localPosition = new Vector3 (count % 3 * 180 - 180, -80 * (count / 3) - 100, -1.0f);
                m_lineObjects.Add (lineObj);
                count++;
            }
        }), requestError => {
        });
        m_balloonCount = m_balloons.Count;
    }

    public void Show(int chatNo)
    {
        m_controller.ChangeViewState(MyStatusView.ViewState.CHAT_CHANGE);
        m_chatNo = chatNo;
        JSONObject userChats = ModelManager<UserChatModelManager,UserChatModel>.I.Json;
        // Needs the UserChat cache loaded with a chat of this "no"; with no match, ElementAt(0)
        // throws.
        JSONObject userChat = (JSONObject)Enumerable.Where(userChats.list.ToArray (), j => (int)((JSONObject)j).GetField ("no").n == m_chatNo).ElementAt (0);
        selectBalloonId = (int)userChat.GetField ("balloonId").n;
        selectLineId = (int)userChat.GetField ("lineId").n;
        m_selectLine.text = userChat.GetField ("text").str;
        m_lineBox.SetActive(true);

        if (m_SlideItem) {
            m_SlideItem.Show (true);
        }   

        ShowSelectBalloon ();
    }



	public void Hide(bool isAnim)
	{
        if (m_SlideItem) {
            m_SlideItem.Hide (isAnim);
        }   

        m_lineBox.SetActive(false);
	}

    private void ShowSelectBalloon() {
        Sprite selectSprite = m_balloons [selectBalloonId - 1];
        m_selectBalloon.sprite = selectSprite;
        // With five balloons, id 1 hides prev, id 5 hides next, and ids 2 to 4 show both buttons.
        if (selectBalloonId == 1) {
            m_prevButton.SetActive (false);
            m_nextButton.SetActive (true);
        } else if (selectBalloonId == m_balloonCount) {
            m_prevButton.SetActive (true);
            m_nextButton.SetActive (false);
        } else {
            m_prevButton.SetActive (true);
            m_nextButton.SetActive (true);
        }
    }

    public void OnTouchLine(int lineId) {
        selectLineId = lineId;
        // Compares the float "id" directly, while Show truncates "no" to int; an unmatched id
        // makes ElementAt(0) throw.
        JSONObject selectedLine = (JSONObject)Enumerable.Where(m_lineJson.list.ToArray (), j => ((JSONObject)j).GetField ("id").n == selectLineId).ElementAt (0);
        m_selectLine.text = selectedLine.GetField ("text").str;
    }

    public void OnTouchPrevButton() {
        // There is no bound check here; ShowSelectBalloon hides the prev button once the id
        // reaches 1.
        selectBalloonId--;
        ShowSelectBalloon ();
    }

    public void OnTouchNextButton() {
        selectBalloonId++;
        ShowSelectBalloon ();
    }

    public void OnTouchSubmitButton() {
        System.Collections.Hashtable query = new System.Collections.Hashtable();
        query.Add ("no", m_chatNo);
        query.Add("balloonId", selectBalloonId);
        query.Add("lineId", selectLineId);
        // Sends the chat's no with the chosen balloon and line ids.
        HTTP.AjaxRequest("chat/update", query, new WWWJsonResponse(data => {
            JSONObject resultUserChat = data.GetField("userChat");
            if  (resultUserChat != null) {
                // Rebuilds the cached list in its original order, swapping in the server's copy
                // for the chat with this no.
                JSONObject newUserChats = new JSONObject ();
                JSONObject chats = ModelManager<UserChatModelManager,UserChatModel>.I.Json;
                foreach (JSONObject chat in chats.list) {
                    if ((int)chat.GetField("no").n == m_chatNo) {
                        newUserChats.Add (resultUserChat);
                    } else {
                        newUserChats.Add (chat);
                    }
                }
                // Assigning through the setter stores the new list; UserChat has no case there, so
                // no header update runs.
                ModelManager<UserChatModelManager,UserChatModel>.I.Json = newUserChats;
                m_controller.chatSelectView.OnInit();
            }

            // Success and error both end back at the chat select view.
            Hide(false);
            m_controller.chatSelectView.Show ();
        }), requestError => {
            Hide(false);
            m_controller.chatSelectView.Show ();
        });
    }
}}
