/*
 * Shows a Google account's name, cut to 24 characters, and passes that account to the callback
 * given to Init when the button is touched.
 */
using System;
using UnityEngine;
using Tallafen;

namespace Tallafen.Common
{
	public class GoogleAccountBox : MonoBehaviour 
	{
		[SerializeField]
		private TextMesh m_name;
		 
		private Action<GoogleAccountModel> m_callback;

		public GoogleAccountModel googleAccountModel = new GoogleAccountModel();

		public void Init(GoogleAccountModel GoogleAccountModel, Action<GoogleAccountModel> callback)
		{
			m_callback = callback;

			googleAccountModel = GoogleAccountModel;
			// A 30-character name shows its first 24 characters plus "...".
			if(googleAccountModel.name.Length > 24){
				m_name.text = googleAccountModel.name.Substring(0, 24) + "...";
			}else{
				m_name.text = googleAccountModel.name;
			}
		}

		public void OnTouchButton()
		{
			m_callback(googleAccountModel);
		}
	}
}
