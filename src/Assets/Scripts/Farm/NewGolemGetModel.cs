/*
 * Fills the reveal card from one user golem entry, using its atlas, id, rarity "r" and name "nm".
 * It plays the intro animation and passes the intro's end to its parent. On close it hides its
 * effects, shrinks to zero over 0.4 s and then reports back to NewGolemGet.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Tallafen.Farm {
	public class NewGolemGetModel : MonoBehaviour {

		private NewGolemGet m_NewGolemGet;
		private Animation m_Animation;
		private readonly int MAX_RARITY = 5;
		
		[SerializeField]
		private List<GameObject> m_EffectList = new List<GameObject>();
		
		public void Init(NewGolemGet parent, FarmController controller, JSONObject data) {
			m_NewGolemGet = parent;
			m_Animation = GetComponent<Animation>();

			int atlasId = (int)data.GetField("atlas").n;
			int golemId = (int)data.GetField("id").n;
			int golemR = (int)data.GetField("r").n;
			
			
			exSprite modelSprite = transform.FindChild("golem/GolemImage").GetComponent<exSprite>();
			exAtlas atlas = controller.GetAtlas(Ast.FarmGolemAtlas, atlasId);
			modelSprite.SetSprite(
				atlas,
				atlas.GetIndexByName("GOLEM_" + golemId.ToString("000") + "_05"),
				false
			);

			// Example: r 3 sets stars 1 to 3 to "star" and stars 4 and 5 to "starBlank"; an r
			// above 5 fills all five.
			for (int i = 0; i < MAX_RARITY; i++) {
				exSprite hosi = transform.FindChild("hosi/hosi" + (i+1) + "/icon").GetComponent<exSprite>();
				if (i < golemR) {
					//よくわからないけど星はなぜかicon
					hosi.SetSprite(
						hosi.atlas,
						hosi.atlas.GetIndexByName("star"),
						false
					);
				} else {
					hosi.SetSprite(
						hosi.atlas,
						hosi.atlas.GetIndexByName("starBlank"),
						false
					);
				}
			}
			
			TextMesh nameText = transform.FindChild("back/back3/GolemName").GetComponent<TextMesh>();
			nameText.text = data.GetField("nm").str;
		}
		
		public void StartAnim() {
			m_Animation.Play("NewGolemGet");
		}
		
		/// <summary>
		/// Enables touch-to-close on the parent.
		/// </summary>
		public void OnCompleteStartAnim() {
			m_NewGolemGet.OnCompleteStartAnim();
		}
		
		public void CloseAnim() {
			// Effects are switched off before the shrink starts.
			foreach(var effect in m_EffectList) {
				effect.SetActive(false);
			}
			
			Vector3 nowS = transform.localScale;
			iTween.Stop(gameObject);
			iTween.ValueTo(
				gameObject,
				iTween.Hash(
					"from", nowS,
					"to", Vector3.zero,
					"time", 0.4f,
					"easetype", iTween.EaseType.easeOutCubic,
					"onupdate", (System.Action<Vector3>)((nowValue)=>{
						transform.localScale = nowValue;
					}),
					"oncomplete", (System.Action)(()=>{
						// This runs once the scale reaches zero, and the parent then destroys the
						// whole reveal.
						m_NewGolemGet.OnCompleteCloseAnim();
					})
				)
			);
		}
	}
}
