/*
 * Fills three TextMesh labels with translated chapter and story numbers, story title and cookie
 * count, then shows the window. After that, each frame where mouse button 0 goes down, is held or
 * comes up hands control to the serialized event dispatcher. OnStoryClear then runs the stored
 * callback and destroys the window.
 */
using UnityEngine;
using Tallafen.Common;
using System;

public class StoryClearWindow : MonoBehaviour {

	[SerializeField] private EventDispatcher m_StoryClearEventDispatcher;
	private TextMesh m_ChapterStory;
	private TextMesh m_StoryTitle;
	private TextMesh m_CookieNum;
	private Action m_CallBack;

	public Action CallBack { set{ this.m_CallBack = value;}}

	public void Init (int chapterId, int storyId, string storyTitle, int givenCookieNum) {
		// The child paths must exist under this object, because each lookup is dereferenced
		// straight away.
		m_ChapterStory = gameObject.transform.FindChild("StoryClearWindow/Texts/ChapterStory").gameObject.GetComponent<TextMesh>();
		m_ChapterStory.text = Util.Translate("QUEST_STORY_CLEAR_CLEARD_NUM", chapterId, storyId);
		m_StoryTitle = gameObject.transform.FindChild("StoryClearWindow/Texts/StoryTitle").gameObject.GetComponent<TextMesh>();
		m_StoryTitle.text = Util.Translate("QUEST_STORY_CLEAR_TITLE", storyTitle);
		m_CookieNum = gameObject.transform.FindChild("StoryClearWindow/Cookie/num").gameObject.GetComponent<TextMesh>();
		m_CookieNum.text = Util.Translate("QUEST_STORY_CLEAR_COOKIE", givenCookieNum);
		this.gameObject.SetActive(true);
		Util.HandleEventDispatcher(false,m_StoryClearEventDispatcher.name);

	}

	void Update()
	{
		// A frame with no button-0 activity returns here, so the dispatcher only sees press, hold
		// or release frames.
		if(!Input.GetMouseButtonDown(0) && !Input.GetMouseButton(0) && !Input.GetMouseButtonUp(0))
		{
			return;
		}
		
		if(m_StoryClearEventDispatcher != null)
		{
			Util.HandleEventDispatcher(false,m_StoryClearEventDispatcher.name);
			if(m_StoryClearEventDispatcher.DispatchEvent())
			{
				return;
			}
		}
	}

	/// <summary>
	/// m_CallBack is invoked directly, so CallBack must be set before this runs; the object is
	/// destroyed only after the callback returns.
	/// </summary>
	public void OnStoryClear()
	{
		Util.HandleEventDispatcher(true,m_StoryClearEventDispatcher.name);
		m_CallBack();
		Destroy(gameObject);
	}

}
