using System;
using System.Collections.Generic;
using UnityEngine;
using Tallafen.Farm;

namespace Tallafen.Common
{
	/// <summary>
	/// The shared dialog: the message popup of PopupMessageBase, custom one- or two-button
	/// popups, item lists (consumption, reward) and the panels it hosts (age, achievement,
	/// caution, Google Play login, recruitment, timeout, tutorial confirm, cookie). Every panel
	/// shares the frame and reports through the same callback.
	/// </summary>
	public class PopupDialog : PopupMessageBase
	{
		public enum ButtonType
		{
			Ok,
			Yes,
			No,
			Close,
			Cancel,
			Button1,
			Button2,
		}

		/// <summary>
		/// One or two labelled buttons; with label2 unset only Button1 is shown.
		/// </summary>
		public class CustomButtonInfo
		{
			public string desc;
			public string label1;
			public string label2;
			public Color labelColor1 = Color.white;
			public Color labelColor2 = Color.white;
			public GeneralButton.ButtonType type1 = GeneralButton.ButtonType.Positive;
			public GeneralButton.ButtonType type2 = GeneralButton.ButtonType.Positive;
			public Action<ButtonType> callback;
		}

		// ================================ [ inner field ] ================================
		private TextMesh m_Items;			// アイテム一覧
		private TextMesh m_Note;			// 注意書き
		private GameObject m_Button1;
		private GameObject m_Button2;
		private ButtonType m_Button1Result;
		private ButtonType m_Button2Result;
		private bool m_IsVisibleBackground = true;
		private Vector3 m_DefaultPopupPos;

		private AgeDialog m_AgeDialog;
		private AchievementDialog m_AchievementDialog;
		private CautionDialog m_CautionDialog;
		private GooglePlayLoginDialog m_GooglePlayLoginDialog;
		private RecruitmentDialog m_RecruitmentDialog;
		private TimeoutDialog m_TimeoutDialog;
		private TutorialConfirmDialog m_TutorialConfirmDialog;
		private CookieDialog m_CookieDialog;

		public AchievementDialog AchievementDialog { get { return m_AchievementDialog; } }
		public RecruitmentDialog RecruitmentDialog { get { return m_RecruitmentDialog; } }

		/// <summary>
		/// 初期化
		/// </summary>
		protected override void Init()
		{
			base.Init();
			m_DefaultPopupPos = m_popup.transform.localPosition;
			m_Items = GetPart<TextMesh>(m_popup.transform, "Items");
			m_Note = GetPart<TextMesh>(m_popup.transform, "Note");
			m_Button1 = CreateButton("Button1", () => Finish(m_Button1Result));
			m_Button2 = CreateButton("Button2", () => Finish(m_Button2Result));
			GetPart<GeneralButton>(m_Button1);
			GetPart<GeneralButton>(m_Button2);

			// パネルはプレハブの中身なので、無いものは null のまま
			m_AgeDialog = FindPanel<AgeDialog>("AgeDialog");
			if (m_AgeDialog != null) m_AgeDialog.Init(this, m_Frame);
			m_AchievementDialog = FindPanel<AchievementDialog>("AchievementDialog");
			if (m_AchievementDialog != null) m_AchievementDialog.Init(this, m_Frame);
			m_CautionDialog = FindPanel<CautionDialog>("CautionDialog");
			if (m_CautionDialog != null) m_CautionDialog.Init(this, m_Frame);
			m_GooglePlayLoginDialog = FindPanel<GooglePlayLoginDialog>("GooglePlayLoginDialog");
			if (m_GooglePlayLoginDialog != null) m_GooglePlayLoginDialog.Init(this, m_Frame);
			m_RecruitmentDialog = FindPanel<RecruitmentDialog>("RecruitmentDialog");
			if (m_RecruitmentDialog != null) m_RecruitmentDialog.Init(this, m_Frame);
			m_TimeoutDialog = FindPanel<TimeoutDialog>("TimeoutDialog");
			if (m_TimeoutDialog != null) m_TimeoutDialog.Init(this, m_Frame);
			m_TutorialConfirmDialog = FindPanel<TutorialConfirmDialog>("TutorialConfirmDialog");
			if (m_TutorialConfirmDialog != null) m_TutorialConfirmDialog.Init(this, m_Frame);
			m_CookieDialog = FindPanel<CookieDialog>("CookieDialog");
			if (m_CookieDialog != null) m_CookieDialog.Init(this, m_Frame);
			HideParts();
		}

		private T FindPanel<T>(string name) where T : MonoBehaviour
		{
			Transform trans = m_popup.transform.FindChild(name);
			return trans != null ? GetPart<T>(trans.gameObject) : null;
		}

		// ================================================================ [ public method ]
		/** OK だけの通知（結果は受け取らない） */
		public void Open(string desc)
		{
			OpenOk(desc, null);
		}

		/** 見た目の違う「はい」「いいえ」（ラベルは任意） */
		public void OpenCustomYesNo(string desc, Action<ButtonType> callback, string yesLabel = null, string noLabel = null)
		{
			OpenCustomYesNoWithSizePos(desc, callback, yesLabel, noLabel, 0f, 0f, 0f, 0f);
		}

		/// <summary>
		/// Yes and No with their own labels; a label size of 0 keeps the default size, and the
		/// label positions are heights within the buttons (0 is the middle).
		/// </summary>
		public void OpenCustomYesNoWithSizePos(string desc, Action<ButtonType> callback, string yesLabel, string noLabel, float yesSize, float noSize, float yesPosY, float noPosY)
		{
			HideParts();
			SetButton(m_Button1, ButtonType.No, noLabel, Color.white, GeneralButton.ButtonType.Negative, noSize, noPosY);
			SetButton(m_Button2, ButtonType.Yes, yesLabel, Color.white, GeneralButton.ButtonType.Positive, yesSize, yesPosY);
			OpenMessage(desc, callback, m_Button1, m_Button2);
		}

		public void OpenCustomButton(CustomButtonInfo info)
		{
			HideParts();
			SetButton(m_Button1, ButtonType.Button1, info.label1, info.labelColor1, info.type1, 0f, 0f);
			if (info.label2 == null)
			{
				OpenMessage(info.desc, info.callback, m_Button1);
				return;
			}
			SetButton(m_Button2, ButtonType.Button2, info.label2, info.labelColor2, info.type2, 0f, 0f);
			OpenMessage(info.desc, info.callback, m_Button1, m_Button2);
		}

		/** ラベル付きボタン一つ（押すと Yes） */
		public void OpenCustomButton(string desc, Action<ButtonType> callback, string label)
		{
			HideParts();
			SetButton(m_Button1, ButtonType.Yes, label, Color.white, GeneralButton.ButtonType.Positive, 0f, 0f);
			OpenMessage(desc, callback, m_Button1);
		}

		/** ラベル付きボタン（押すと Yes）と閉じるボタン */
		public void OpenCustomButtonWithClose(string desc, Action<ButtonType> callback, string label)
		{
			HideParts();
			SetButton(m_Button1, ButtonType.Yes, label, Color.white, GeneralButton.ButtonType.Positive, 0f, 0f);
			OpenMessage(desc, callback, m_Button1, m_ButtonClose);
		}

		/** 消費するものを並べた「はい」「いいえ」 */
		public void OpenConsumption(string desc, List<PopupItem> items, Action<ButtonType> callback, string note = null)
		{
			HideParts();
			ShowItems(items);
			m_Note.text = note != null ? note : string.Empty;
			m_Note.gameObject.SetActive(note != null);
			OpenMessage(desc, callback, m_ButtonYes, m_ButtonNo);
		}

		/** クッキーの消費数（所持数はユーザ情報から） */
		public void OpenConsumptionCookie(string desc, int amount, Action<ButtonType> callback)
		{
			OpenConsumptionCookie(desc, null, amount, HeldCookie(), callback);
		}

		/** クッキーの消費数と買うものの名前 */
		public void OpenConsumptionCookie(string desc, int amount, string name, Action<ButtonType> callback)
		{
			OpenConsumptionCookie(desc, name, amount, HeldCookie(), callback);
		}

		/** クッキーの消費数と所持数を並べた「はい」「いいえ」 */
		public void OpenConsumptionCookie(string desc, string note, int amount, int current, Action<ButtonType> callback)
		{
			HideParts();
			m_Items.text = string.Format("{0} / {1}", amount, current);
			m_Items.gameObject.SetActive(true);
			m_Note.text = note != null ? note : string.Empty;
			m_Note.gameObject.SetActive(note != null);
			OpenMessage(desc, callback, m_ButtonYes, m_ButtonNo);
		}

		/// <summary>
		/// The rewards with OK; pos moves the popup for this opening only.
		/// </summary>
		public void OpenReward(string desc, List<PopupItem> items, Action<ButtonType> callback, Vector3 pos = default(Vector3))
		{
			HideParts();
			ShowItems(items);
			m_popup.transform.localPosition = m_DefaultPopupPos + pos;
			OpenMessage(desc, callback, m_ButtonOk);
		}

		/** 生年月日入力 */
		public void OpenAge()
		{
			HideParts();
			m_callback = null;
			m_AgeDialog.Show();
			Open();
		}

		/** チュートリアル確認 */
		public void OpenTutorialConfirm(string desc, Action<ButtonType> callback)
		{
			HideParts();
			m_callback = callback;
			m_TutorialConfirmDialog.SetActive(true);
			m_TutorialConfirmDialog.SetDesc(desc);
			Open();
		}

		/** 称号の詳細（受け取りは Ok） */
		public void OpenAchievement(ArugiraChallengeItem item, Action<ButtonType> callback)
		{
			HideParts();
			m_callback = callback;
			m_AchievementDialog.SetData(item);
			Open();
		}

		/** Google Play ログインの確認（ログインは Ok） */
		public void OpenGooglePlayLogin(Action<ButtonType> callback)
		{
			HideParts();
			m_callback = callback;
			m_GooglePlayLoginDialog.SetActive(true);
			m_GooglePlayLoginDialog.SetHeight();
			Open();
		}

		/** 募集コードの表示 */
		public void OpenRecruitmentDialog(string recruitmentCode, Action<ButtonType> callback)
		{
			HideParts();
			m_callback = callback;
			m_RecruitmentDialog.Show(recruitmentCode);
			Open();
		}

		public void CloseRecruitmentDialog()
		{
			m_RecruitmentDialog.OnClose();
		}

		/// <summary>
		/// The transform of a standard button, for pointing at it.
		/// </summary>
		public Transform ButtonTrans(ButtonType type)
		{
			switch (type)
			{
			case ButtonType.Yes:
				return m_ButtonYes.transform;
			case ButtonType.No:
				return m_ButtonNo.transform;
			case ButtonType.Close:
				return m_ButtonClose.transform;
			case ButtonType.Button1:
				return m_Button1.transform;
			case ButtonType.Button2:
				return m_Button2.transform;
			}
			return m_ButtonOk.transform;
		}

		/// <summary>
		/// Shows or hides the dark background; the choice holds for later openings.
		/// </summary>
		public void SetVisibleBackground(bool isVisible)
		{
			m_IsVisibleBackground = isVisible;
			ApplyBackground();
		}

		/// <summary>
		/// The back key presses Close, No, the negative custom button or a panel's cancel, in that
		/// order; a popup with only one way out takes OK (or its one button). A lone forced button
		/// such as the update popup stays open.
		/// </summary>
		public void OnCloseBackKey()
		{
			if (m_ButtonClose.activeSelf)
			{
				OnClose();
			}
			else if (m_ButtonNo.activeSelf)
			{
				OnNo();
			}
			else if (m_Button2.activeSelf)
			{
				Finish(m_Button1Result);
			}
			else if (m_ButtonOk.activeSelf)
			{
				OnOk();
			}
			else if (!m_Button1.activeSelf)
			{
				OnCancel();
			}
		}

		// ================================================================ [ protected method ]
		protected override void Open()
		{
			base.Open();
			ApplyBackground();
		}

		protected override void HideParts()
		{
			base.HideParts();
			m_popup.transform.localPosition = m_DefaultPopupPos;
			m_Items.gameObject.SetActive(false);
			m_Note.gameObject.SetActive(false);
			m_Button1.SetActive(false);
			m_Button2.SetActive(false);
			HidePanel(m_AgeDialog);
			HidePanel(m_AchievementDialog);
			HidePanel(m_CautionDialog);
			HidePanel(m_GooglePlayLoginDialog);
			HidePanel(m_RecruitmentDialog);
			HidePanel(m_TimeoutDialog);
			HidePanel(m_TutorialConfirmDialog);
			HidePanel(m_CookieDialog);
		}

		// ================================================================ [ private method ]
		private static void HidePanel(MonoBehaviour panel)
		{
			if (panel != null)
			{
				panel.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// The cookies held, as the last user/myext reply said (0 before one came).
		/// </summary>
		private static int HeldCookie()
		{
			JSONObject myExt = ModelManager<MyExtModelManager, MyExtModel>.I.Json;
			if (myExt == null || !myExt.HasField("gold"))
			{
				return 0;
			}
			return (int)myExt.GetField("gold").n;
		}

		private void ApplyBackground()
		{
			m_BackgroundSprite.color = m_IsVisibleBackground ? m_BackgroundDefaultColor : Color.clear;
		}

		/// <summary>
		/// Sets what a custom button reports, its label (child "Text") and its look.
		/// </summary>
		private void SetButton(GameObject button, ButtonType result, string label, Color labelColor, GeneralButton.ButtonType look, float labelSize, float labelPosY)
		{
			if (button == m_Button1)
			{
				m_Button1Result = result;
			}
			else
			{
				m_Button2Result = result;
			}
			button.GetComponent<GeneralButton>().buttonType = look;
			TextMesh text = GetPart<TextMesh>(button.transform, "Text");
			text.text = label != null ? label : string.Empty;
			text.color = labelColor;
			if (labelSize != 0f)
			{
				text.characterSize = labelSize;
			}
			Vector3 pos = text.transform.localPosition;
			text.transform.localPosition = new Vector3(pos.x, labelPosY, pos.z);
		}

		/// <summary>
		/// One line per item: a single amount, a before and after value, or a text.
		/// </summary>
		private void ShowItems(List<PopupItem> items)
		{
			var lines = new List<string>();
			foreach (PopupItem item in items)
			{
				string name = string.IsNullOrEmpty(item.GetTitle()) ? item.GetItemType().ToString() : item.GetTitle();
				if (item.GetItemType() == PopupItem.ItemType.Text)
				{
					lines.Add(item.GetText());
				}
				else if (item.GetBeforeValue() >= 0 || item.GetAfterValue() >= 0)
				{
					lines.Add(string.Format("{0} {1} → {2}", name, item.GetBeforeValue(), item.GetAfterValue()));
				}
				else
				{
					lines.Add(string.Format("{0} {1}", name, item.GetAmount()));
				}
			}
			m_Items.text = string.Join("\n", lines.ToArray());
			m_Items.gameObject.SetActive(true);
		}
	}
}
