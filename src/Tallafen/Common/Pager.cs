/*
 * Drives a page bar. It holds the current and maximum page, shows an "n/m" label, shows or hides
 * the previous and next buttons, and reports the new page through the callback. The draw methods
 * call the callback without a null check, so Init must run first. A maximum of 0 pages makes the
 * current page 0.
 */
using UnityEngine;
using System;

namespace Tallafen.Common {
	public class Pager : MonoBehaviour {
		private Action<int> m_callback;
		[SerializeField] private TextMesh m_pageText;
		[SerializeField] private GameObject m_preButton;
		[SerializeField] private GameObject m_preSkipButton;
		[SerializeField] private GameObject m_nextButton;
		[SerializeField] private GameObject m_nextSkipButton;

		private int m_nowPage = 1;
		private int m_maxPage = 1;

		public void Init(int maxPage, Action<int> callback) {
			m_nowPage = 1;
			// With no pages, the label reads "0/0" and every button is hidden, because page 0
			// matches both checks in SetButton.
			if (maxPage==0) {
				m_nowPage = 0;
			}
			m_maxPage = maxPage;
			m_callback = callback;
			SetPageText();
			SetButton();
			m_callback(m_nowPage);
		}

		public void SetDefault() {
			m_nowPage = 1;
			if (m_maxPage==0) {
				m_nowPage = 0;
			}
			SetPageText();
			SetButton();
			if (m_callback != null) {
				m_callback(m_nowPage);
			}
		}

		/// <summary>
		/// Changes only the maximum; the current page stays the same and the callback is not
		/// called.
		/// </summary>
		public void SetMaxPage(int maxPage) {
			m_maxPage = maxPage;
			SetPageText();
			SetButton();
		}

		private void SetPageText() {
			m_pageText.gameObject.SetActive(true);
			m_pageText.text = m_nowPage.ToString() + "/" + m_maxPage.ToString() + " ページ";
		}

		private void SetButton() {
			m_preButton.SetActive(true);
			m_preSkipButton.SetActive(true);
			m_nextButton.SetActive(true);
			m_nextSkipButton.SetActive(true);

			// Page 1 of 1 hides all four buttons; page 2 of 5 shows all four.
			if (m_nowPage == 0 || m_nowPage == 1) {
				m_preButton.SetActive(false);
				m_preSkipButton.SetActive(false);
			} 
			if (m_nowPage == m_maxPage) {
				m_nextButton.SetActive(false);
				m_nextSkipButton.SetActive(false);
			}

		}

		public void drawNextPage() {
			// There is no bounds check here; the hidden next buttons are what stop the page from
			// going past the last one.
			m_nowPage++;
			SetPageText();
			SetButton();
			m_callback(m_nowPage);
		}
		public void drawLastPage() {
			m_nowPage = m_maxPage;
			SetPageText();
			SetButton();
			m_callback(m_nowPage);
		}
		public void drawPrePage() {
			m_nowPage--;
			SetPageText();
			SetButton();
			m_callback(m_nowPage);
		}
		public void drawFirstPage() {
			m_nowPage = 1;
			SetPageText();
			SetButton();
			m_callback(m_nowPage);
		}

		/// <summary>
		/// Redraws the label and buttons without calling the callback.
		/// </summary>
		public void redrawPage(int nowPage) {
			m_nowPage = nowPage;
			SetPageText();
			SetButton();
		}

		public void HideAll() {
			m_pageText.gameObject.SetActive(false);
			m_preButton.SetActive(false);
			m_preSkipButton.SetActive(false);
			m_nextButton.SetActive(false);
			m_nextSkipButton.SetActive(false);
		}
	}
}
