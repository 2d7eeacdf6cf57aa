/*
 * Shows one JSON line's text and reports its id to the ChatChangeView given to Init when touched;
 * Init must run first, because it sets both.
 */
using UnityEngine;
using Tallafen;
using Tallafen.Common;

namespace Tallafen.Status
{
    public class Line : MonoBehaviour 
	{
		public class LineInfo
		{
			public int id;
			public string text;
		}

		public LineInfo lineInfo{get; private set;}
		
		private ChatChangeView m_chatChangeView;

		[SerializeField]
		private TextMesh m_text;

		public void Init(ChatChangeView ChatChangeView, JSONObject jsonLine)
		{
			m_chatChangeView = ChatChangeView;
			lineInfo = new LineInfo();
			
			// The JSON number is cast to int, so any fraction is dropped.
			lineInfo.id = (int)jsonLine.GetField("id").n;
			lineInfo.text = jsonLine.GetField("text").str;
			m_text.text = lineInfo.text;
		}

		public void OnTouchLine()
		{
			m_chatChangeView.OnTouchLine(lineInfo.id);
		}
	}
}
