/*
 * Open stores a callback and shows the list; touching a question parses its handler's param as an
 * int, passes it to the callback, then hides the list. AdvancedView reads isShow to decide whether
 * back closes this list.
 */
using System;
using UnityEngine;
using Tallafen;

namespace Tallafen.Status
{
	public class SecretQuestionView : MonoBehaviour 
	{
		private Action<int> m_callback;

		public bool isShow;

		// 質問の文言（種類の順）
		[SerializeField] private string[] m_questionTexts;

		public string[] questionTexts
		{
			get { return m_questionTexts; }
		}
		
		public void Open(Action<int> callback)
		{
			m_callback = callback;
			Show();
		}
		
		public void Show()
		{
			gameObject.SetActive(true);
			isShow = true;
		}
		
		public void Hide()
		{
			gameObject.SetActive(false);
			isShow = false;
		}

		/// <param name="handler">the question button's EventHandler, which sends itself; its param is the question type</param>
		public void OnTouchQuestion(Tallafen.Common.EventHandler handler)
        {
			// A non-numeric param makes int.Parse throw, so neither the callback nor Hide runs.
			int questionType = int.Parse(handler.param);
			m_callback(questionType);
			Hide();
		}
	}
}
