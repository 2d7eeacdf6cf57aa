/*
 * Drives the ending screen of a story gacha. Init loads the number texture and reads an optional
 * ending layout from a JSON text asset for each character slot, 1 through the given count. It then
 * places and skins the matching CharaInfo and WholeBody children. Layout values missing from the
 * JSON fall back to defaults, and slots without a layout keep their scene positions. Play shows
 * the object, starts its animation and fades the overlay plane out, and OnFadeInRarity reveals the
 * info labels in two stages.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Tallafen.Episode
{
	public class StoryGacha_Ending : MonoBehaviour
	{
		int m_StoryGachaId;
		int m_NumberOfCharacters;

		[SerializeField] GameObject m_Number;
		[SerializeField] GameObject m_FadePlane;
		[SerializeField] exSpriteBorder m_BottomShadow;
		[SerializeField] SpriteRenderer m_BackButtonSprite;

		/// <summary>
		/// Receives both the Unit Type and the Name renderers of each CharaInfo, so both fade in
		/// together in the first stage of OnFadeInRarity.
		/// </summary>
		List<SpriteRenderer> m_CharaInfoNameList = new List<SpriteRenderer>();
		List<SpriteRenderer> m_CharaInfoRarityList = new List<SpriteRenderer>();

		/// <summary>
		/// Layouts keyed first by character count, then by 1-based slot number; Init fills only the
		/// entry for its count, and only for slots whose JSON has an ending section.
		/// </summary>
		[SerializeField] Dictionary<int, Dictionary<int, PositionData>> m_PositionDataMap
			= new Dictionary<int, Dictionary<int, PositionData>>();

		/// <summary>
		/// Per-slot layout: whole-body position, rotation, uniform sprite scale and sorting order,
		/// plus positions for the info panel and its name label.
		/// </summary>
		[Serializable]
		class PositionData
		{
			public Vector3 localPosition = Vector3.zero;
			public Vector3 localEulerAngles = Vector3.up * 180;
			public float size;
			public int orderInLayer;

			public Vector3 charaInfoPosition = Vector3.zero;
			public Vector3 charaInfoNamePosition = Vector3.zero;

			public PositionData(Vector3 p, Vector3 e, float s, int o, Vector3 cp, Vector3 cnp)
			{
				localPosition = p;
				localEulerAngles = e;
				size = s;
				orderInLayer = o;

				charaInfoPosition = cp;
				charaInfoNamePosition = cnp;
			}
		}

		/// <summary>
		/// Starts hidden, with the bottom shadow fully transparent and every CharaInfo and
		/// WholeBody child inactive; Init and Play bring back what is needed.
		/// </summary>
		void Awake()
		{
			gameObject.SetActive(false);

			{
				Color color = Color.white;
				color.a = 0;
				m_BottomShadow.color = color;
			}

			DisableAllCharaInfo();
			DisableAllWholeBodies();
		}

		void Update()
		{
			// While the animation plays, the skip button fades toward opaque and the back button
			// toward transparent, and the reverse once it stops; a lerp factor of 0.2 closes a
			// fifth of the gap each frame, e.g. alpha 0 goes to 0.2, then 0.36.
			if(Singleton<StoryGachaPlayer>.I != null && Singleton<StoryGachaPlayer>.I.SkipButton != null)
			{
				SpriteRenderer renderer = Singleton<StoryGachaPlayer>.I.SkipButton.GetComponent<SpriteRenderer>();
				Color color = renderer.color;
				color.a = Mathf.Lerp(color.a, animation.isPlaying ? 1 : 0, 0.2f);
				renderer.color = color;
			}

			{
				Color color = m_BackButtonSprite.color;
				color.a = Mathf.Lerp(color.a, animation.isPlaying ? 0 : 1, 0.2f);
				m_BackButtonSprite.color = color;
			}
		}

		public void Init(int storyGachaId, int numberOfCharacters)
		{
			m_StoryGachaId = storyGachaId;
			m_NumberOfCharacters = numberOfCharacters;

			//number
			m_Number.renderer.material.mainTexture = AstHelper.LoadFromStoryGachaNumberAsTexture2D(Ast.StoryGacha, storyGachaId);

			// Slots are 1-based, so a count of 3 reads assets 1, 2 and 3; a missing asset, or one
			// without an ending section, leaves that slot without a layout.
			for(int n=1; n<numberOfCharacters+1; n++)
			{
				TextAsset textAsset = AstHelper.LoadFromStoryGachaAsTextAsset(Ast.StoryGacha, storyGachaId, n);
				if(textAsset == null) continue;
				JSONInStream jsi = new JSONInStream(textAsset.text);
				if(jsi.Has("ending"))
				{
					jsi.Start("ending");
					
					string localPosition_str = "0,0,0";
					if(jsi.Has("localPosition"))
					{
						jsi.Content("localPosition", out localPosition_str);
					}

					string localEulerAngles_str = "0,180,0";
					if(jsi.Has("localEulerAngles"))
					{
						jsi.Content("localEulerAngles", out localEulerAngles_str);
					}

					float size = 0.00035f;
					if(jsi.Has("size"))
					{
						jsi.Content("size", out size);
					}

					int orderInLayer = 1;
					if(jsi.Has("orderInLayer"))
					{
						jsi.Content("orderInLayer", out orderInLayer);
					}


					string charaInfoPosition_str = "0,0,0";
					if(jsi.Has("charaInfoPosition"))
					{
						jsi.Content("charaInfoPosition", out charaInfoPosition_str);
					}

					// The name offset is read from the charaNamePosition key.
					string charaInfoNamePosition_str = "0,0.02,0";
					if(jsi.Has("charaNamePosition"))
					{
						jsi.Content("charaNamePosition", out charaInfoNamePosition_str);
					}

					// Creates the inner map on first use for this count; a later Init with the
					// same count overwrites slots by number.
					if(!m_PositionDataMap.ContainsKey(numberOfCharacters)) m_PositionDataMap[numberOfCharacters] = new Dictionary<int, PositionData>();
					m_PositionDataMap[numberOfCharacters][n] = new PositionData(ConvertToVector3(localPosition_str), ConvertToVector3(localEulerAngles_str), size, orderInLayer, ConvertToVector3(charaInfoPosition_str), ConvertToVector3(charaInfoNamePosition_str));

					jsi.End();
				}
			}

			SetUpCharaInfos(numberOfCharacters);
			SetWholeBodies(numberOfCharacters);
		}

		/// <summary>
		/// Splits on commas and parses the first two parts; an unparsable part becomes 0, e.g.
		/// "1.5,abc" gives (1.5, 0), and fewer than two parts throw inside the try and yield zero.
		/// </summary>
		public static Vector2 ConvertToVector2(string str)
		{
			try
			{
				string[] splitedArray = str.Split(',');
				float x = 0f;
				float y = 0f;
				float.TryParse(splitedArray[0], out x);
				float.TryParse(splitedArray[1], out y);
				return new Vector2(x, y);
			}
			catch
			{
				return Vector2.zero;
			}
		}

		/// <summary>
		/// Needs three parts; "0,0.02" has no third, so the caught index error makes the whole
		/// result Vector3.zero rather than (0, 0.02, 0).
		/// </summary>
		public static Vector3 ConvertToVector3(string str)
		{
			try
			{
				string[] splitedArray = str.Split(',');
				float x = 0f;
				float y = 0f;
				float z = 0f;
				float.TryParse(splitedArray[0], out x);
				float.TryParse(splitedArray[1], out y);
				float.TryParse(splitedArray[2], out z);
				return new Vector3(x, y, z);
			}
			catch
			{
				return Vector3.zero;
			}
		}

		void DisableAllCharaInfo()
		{
			foreach(Transform t1 in transform)
			{
				if(t1.name.StartsWith("CharaInfo")) t1.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Activates CharaInfo (i) for each slot and fills its children by name; every child ends
		/// fully transparent so OnFadeInRarity can reveal it.
		/// </summary>
		void SetUpCharaInfos(int numberOfCharacters)
		{
			Dictionary<int, PositionData> positionDict = new Dictionary<int, PositionData>();
			if(m_PositionDataMap.ContainsKey(numberOfCharacters))
			{
				positionDict = m_PositionDataMap[numberOfCharacters];
			}
			
			for(int i=1; i<numberOfCharacters+1; i++)
			{
				Transform t0 = transform.FindChild(string.Format("CharaInfo ({0})", i));
				if(t0 == null) continue;
				t0.gameObject.SetActive(true);
				
				foreach(Transform child in t0)
				{
					SpriteRenderer renderer = child.GetComponent<SpriteRenderer>();

					if(positionDict.ContainsKey(i))
					{
						t0.localPosition = positionDict[i].charaInfoPosition;
					}

					if(child.name.IndexOf("Unit Type") != -1) 
					{
						SetSprite(renderer, AstHelper.StoryGachaType.UnitType, i, new Vector2(0.5f, 0.5f));
						m_CharaInfoNameList.Add(renderer);
					}
					else if(child.name.IndexOf("Rarity") != -1) 
					{
						SetSprite(renderer, AstHelper.StoryGachaType.Rarity, i, new Vector2(0.5f, 0.5f)); 
						m_CharaInfoRarityList.Add(renderer);
					}
					else if(child.name.IndexOf("Name") != -1)
					{
						SetSprite(renderer, AstHelper.StoryGachaType.EndingName, i, Vector2.one * 0.5f);
						m_CharaInfoNameList.Add(renderer);
						
						if(positionDict.ContainsKey(i))
						{
							renderer.transform.localPosition = positionDict[i].charaInfoNamePosition;
						}
					}

					SetAlpha(renderer, 0);
				}
			}
		}

		void DisableAllWholeBodies()
		{
			foreach(Transform t1 in transform)
			{
				if(t1.name.IndexOf("WholeBody") != -1) t1.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// A slot's layout, when present, moves it and sets the sprite's rotation, scale and
		/// sorting order, e.g. size 0.00035 makes a 2000-pixel-wide texture at 1 pixel per unit 0.7
		/// units wide.
		/// </summary>
		void SetWholeBodies(int numberOfCharacters)
		{
			Dictionary<int, PositionData> positionDict = new Dictionary<int, PositionData>();
			if(m_PositionDataMap.ContainsKey(numberOfCharacters))
			{
				positionDict = m_PositionDataMap[numberOfCharacters];
			}

			for(int i=1; i<numberOfCharacters+1; i++)
			{
				Transform t0 = transform.FindChild(string.Format("WholeBody ({0})", i));
				if(t0 == null) continue;
				t0.gameObject.SetActive(true);

				SpriteRenderer spritRenderer = t0.FindChild("Sprite (WholeBody)").GetComponent<SpriteRenderer>();
				SetSprite(spritRenderer, AstHelper.StoryGachaType.WholeBody, i, new Vector2(0.5f, 0.5f));
				{
					if(positionDict.ContainsKey(i))
					{
						t0.localPosition = positionDict[i].localPosition;

						spritRenderer.transform.localEulerAngles = positionDict[i].localEulerAngles;
						spritRenderer.transform.localScale = Vector3.one * positionDict[i].size;
						spritRenderer.sortingOrder = positionDict[i].orderInLayer;
					}
				}
			}
		}

		/// <summary>
		/// Hides the renderer's object when the texture is missing, otherwise shows it with a
		/// sprite covering the whole texture at 1 pixel per unit around the given pivot.
		/// </summary>
		void SetSprite(SpriteRenderer renderer, AstHelper.StoryGachaType type, int number, Vector2 pivot)
		{
			if(renderer == null) return;

			Texture2D texture = AstHelper.LoadFromStoryGachaAsTexture2D(Ast.StoryGacha, m_StoryGachaId, number, type);
			if(texture == null)
			{
				renderer.gameObject.SetActive(false);
			}
			else
			{
				renderer.gameObject.SetActive(true);
				Rect rect = new Rect(0, 0, texture.width, texture.height);
				renderer.sprite = Sprite.Create(texture, rect, pivot, 1f);
			}
		}

		/// <summary>
		/// Fades the plane from opaque to clear over 0.4 s by writing the _TintColor alpha on each
		/// tween step.
		/// </summary>
		public void Play()
		{
			gameObject.SetActive(true);
			animation.Play();

			Color color = Color.white;
			iTween.ValueTo(m_FadePlane, iTween.Hash(
				"from", 1.0f,
				"to", 0.0f,
				"time", 0.4f,
				"onupdate", (Action<float>)((nowValue)=>
				{
					color.a = nowValue;
					m_FadePlane.renderer.material.SetColor("_TintColor", color);
				})
			));
		}

		/// <summary>
		/// Two chained 0.4 s fades: names, unit types and the bottom shadow first, then the rarity
		/// labels once the first completes.
		/// </summary>
		public void OnFadeInRarity()
		{
			Color color = Color.white;
			iTween.ValueTo(gameObject, iTween.Hash(
				"from", 0.0f,
				"to", 1.0f,
				"time", 0.4f,
				"onupdate", (Action<float>)((nowValue)=>
				{
					foreach(SpriteRenderer renderer in m_CharaInfoNameList)
					{
						SetAlpha(renderer, nowValue);
					}

					color.a = nowValue;
					m_BottomShadow.color = color;
				}),
				"oncomplete", (Action)(()=>
				{
					iTween.ValueTo(gameObject, iTween.Hash(
						"from", 0.0f,
						"to", 1.0f,
						"time", 0.4f,
						"onupdate", (Action<float>)((value)=>
					    {
							foreach(SpriteRenderer renderer in m_CharaInfoRarityList)
							{
								SetAlpha(renderer, value);
							}
						})
					));
				})
			));
		}


		/// <summary>
		/// Keeps the renderer's RGB and clamps alpha to 0..1; null renderers are ignored.
		/// </summary>
		void SetAlpha(SpriteRenderer spriteRenderer, float alpha)
		{
			if(spriteRenderer == null) return;

			Color color = spriteRenderer.color;
			color.a = Mathf.Clamp01(alpha);
			spriteRenderer.color = color;
		}

		public bool IsPlaying()
		{
			return true;
		}

		public void OnEnd()
		{
			gameObject.SetActive(false);
		}

		public void OnSkip()
		{

		}

	}
}
