/*
 * Reads an id and text from a JSON line object into lineBoxInfo; nothing is displayed, and
 * touching the box does nothing.
 */
using UnityEngine;
using Tallafen;

namespace Tallafen.Common
{
	public class LineBox : MonoBehaviour 
	{
		public class  LineBoxInfo{
			public int id;
			public string text;
		}

		public LineBoxInfo lineBoxInfo{get; private set;}

		public void Init(JSONObject line)
		{
			lineBoxInfo = new LineBoxInfo();
			// The JSON number is cast to int, so any fraction is dropped.
			lineBoxInfo.id = (int)line.GetField("id").n;
			lineBoxInfo.text = line.GetField("text").str;
		}
		
		// Use this for initialization
		void Start () 
		{
		}
		
		// Update is called once per frame
		void Update () 
		{
		}

		public void OnTouchBox()
		{

		}
	}
}
