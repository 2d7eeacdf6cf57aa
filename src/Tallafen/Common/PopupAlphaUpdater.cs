/*
 * Fades every visual component under this object to one alpha value. The first Update collects the
 * components into sets and sets the alpha to 0. After that, each frame in which m_Alpha differs
 * from the last value applied writes it into every collected color and keeps the RGB. Because of
 * ExecuteInEditMode, this also runs in the editor.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Tallafen.Common {
	[ExecuteInEditMode]
	[System.Serializable]
	public class PopupAlphaUpdater : MonoBehaviour {
		private bool isInitComplete = false;
		[SerializeField] private float m_Alpha = 1f;
		private float m_PreAlpha = 1f;

		private HashSet<TextMesh> m_TextMeshSet = new HashSet<TextMesh>();
		private HashSet<exSpriteBorder> m_ExSpriteBorderSet = new HashSet<exSpriteBorder>();
		private HashSet<SpriteRenderer>	m_SpriteRendererSet = new HashSet<SpriteRenderer>();
		private HashSet<exSpriteFont>	m_ExSpriteFontSet = new HashSet<exSpriteFont>();

		public void Init() {
			if(isInitComplete) {
				return;
			}
			// m_PreAlpha starts at 1, so forcing 0 here makes the first Update turn every
			// collected part fully transparent.
			m_Alpha = 0f;
			InitColorSet();
			isInitComplete = true;
		}

		void Update() {
			Init();

			// This is an exact float comparison, so any change to m_Alpha, however small, triggers
			// a full pass.
			if(m_PreAlpha == m_Alpha) {
				return;
			}

			foreach(var set in m_TextMeshSet) {
				set.color = new Color(set.color.r, set.color.g, set.color.b, m_Alpha);
			}
			foreach(var set in m_ExSpriteBorderSet) {
				set.color = new Color(set.color.r, set.color.g, set.color.b, m_Alpha);
			}
			foreach(var set in m_SpriteRendererSet) {
				set.color = new Color(set.color.r, set.color.g, set.color.b, m_Alpha);
			}
			foreach(var set in m_ExSpriteFontSet) {
				// exSpriteFont has a top color and a bottom color, and both get the new alpha.
				set.topColor = new Color(set.topColor.r, set.topColor.g, set.topColor.b, m_Alpha);
				set.botColor = new Color(set.botColor.r, set.botColor.g, set.botColor.b, m_Alpha);
			}

			m_PreAlpha = m_Alpha;
		}

		private void InitColorSet() {
			m_TextMeshSet.Clear();
			m_ExSpriteBorderSet.Clear();
			m_SpriteRendererSet.Clear();
			InitSetRecursively(transform);
		}

		private void InitSetRecursively(Transform trans) {
			// Only the children are scanned, not this object itself. The sets are filled once, so
			// children added later are not faded. Each object goes into one set only, checked in
			// this order: exSpriteBorder, TextMesh, SpriteRenderer, exSpriteFont.
			foreach(Transform t in trans) {
				InitSetRecursively(t);
				var eFont = t.GetComponent<exSpriteBorder>();
				if(eFont != null) {
					m_ExSpriteBorderSet.Add(eFont);
				} else {
					var tMesh = t.GetComponent<TextMesh>();
					if(tMesh != null) {
						m_TextMeshSet.Add(tMesh);
					} else {
						var sRenderer = t.GetComponent<SpriteRenderer>();
						if(sRenderer != null) {
							m_SpriteRendererSet.Add(sRenderer);
						} else {
							var eSFont = t.GetComponent<exSpriteFont>();
							if(eSFont != null) {
								m_ExSpriteFontSet.Add(eSFont);
							}
						}
					}
				}
			}
		}
	}
}
