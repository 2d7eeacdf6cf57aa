/*
 * Drives the lab's unit-info panel. Init looks up every child widget by path, fills a table of
 * attack-range sprites per unit type, and starts the panel hidden. SetData fills either the stick
 * meter group or the golem meter group and shows only that one. It also passes upgrade costs and
 * held amounts to the UpgradeFrame. Show and Hide fade the whole panel with one value tween that
 * writes a single alpha into every widget each frame, and Hide resets all meters once the fade
 * ends. Init must run before any other call, because every other method uses the fields it fills.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Tallafen.Farm
{
	public class GolemInfo : MonoBehaviour
	{
		exSpriteBorder m_InfoFrame;
		UpgradeTitle m_Title;
		exSpriteBorder m_Line;
		GameObject m_GolemInfoRoot;
		ParamMeter m_HpMeter;
		ParamMeter m_AttackMeter;
		TextMesh m_SpeedLabel;
		TextMesh m_SpeedType;
		exSprite m_AttackIcon;
		SpriteRenderer m_AttackRange;
		[SerializeField] Sprite m_FencerRange;
		[SerializeField] Sprite m_MagicianRange;
		[SerializeField] Sprite m_AngelRange;
		[SerializeField] Sprite m_DevilRange;
		[SerializeField] Sprite m_DragonRange;
		GameObject m_StickInfoRoot;
		ParamMeter m_StickAttackMeter;
		ParamMeter m_StickHpMeter;
		ParamMeter m_StickRecoveryMeter;
		ItemDesc m_Desc;
		UpgradeFrame m_UpgradeFrame;
		LabView.UnitType m_Type;
		/// <summary>
		/// Filled only in Init. Dictionary.Add throws on a duplicate key, so Init must not run
		/// twice. Stick has no entry.
		/// </summary>
		Dictionary<LabView.UnitType, Sprite> m_RangeSpriteDict = new Dictionary<LabView.UnitType, Sprite>();
		LabView m_LabView;

		public UpgradeFrame UpgradeFrame { get { return m_UpgradeFrame; } }
        public LabView LabView { get { return m_LabView; } }

		public void Init(LabView view)
		{
			m_LabView = view;
			m_RangeSpriteDict.Add(LabView.UnitType.Fencer, m_FencerRange);
			m_RangeSpriteDict.Add(LabView.UnitType.Magician, m_MagicianRange);
			m_RangeSpriteDict.Add(LabView.UnitType.Angel, m_AngelRange);
			m_RangeSpriteDict.Add(LabView.UnitType.Devil, m_DevilRange);
			m_RangeSpriteDict.Add(LabView.UnitType.Dragon, m_DragonRange);

			var camera = m_LabView.Camera;

			m_InfoFrame = transform.FindChild("InfoFrame").GetComponent<exSpriteBorder>();
			m_Title = m_InfoFrame.transform.FindChild("Title").GetComponent<UpgradeTitle>();
			m_Title.Init();
			m_Line = m_InfoFrame.transform.FindChild("Line").GetComponent<exSpriteBorder>();
			m_GolemInfoRoot = m_InfoFrame.transform.FindChild("Golem").gameObject;
			m_HpMeter = m_GolemInfoRoot.transform.FindChild("01_Hp").GetComponent<ParamMeter>();
			m_HpMeter.Init();
			m_AttackMeter = m_GolemInfoRoot.transform.FindChild("02_Attack").GetComponent<ParamMeter>();
			m_AttackMeter.Init();
			m_SpeedLabel = m_GolemInfoRoot.transform.FindChild("03_Speed/Label").GetComponent<TextMesh>();
			m_SpeedType = m_GolemInfoRoot.transform.FindChild("03_Speed/Type").GetComponent<TextMesh>();
			m_AttackIcon = m_GolemInfoRoot.transform.FindChild("04_AttackRange/Icon").GetComponent<exSprite>();
			m_AttackRange = m_GolemInfoRoot.transform.FindChild("04_AttackRange/Range").GetComponent<SpriteRenderer>();
			m_StickInfoRoot = m_InfoFrame.transform.FindChild("Stick").gameObject;
			m_StickAttackMeter = m_StickInfoRoot.transform.FindChild("Attack").GetComponent<ParamMeter>();
			m_StickAttackMeter.Init();
			m_StickHpMeter = m_StickInfoRoot.transform.FindChild("Hp").GetComponent<ParamMeter>();
			m_StickHpMeter.Init();
			m_StickRecoveryMeter = m_StickInfoRoot.transform.FindChild("Recovery").GetComponent<ParamMeter>();
			m_StickRecoveryMeter.Init();
			m_Desc = m_InfoFrame.transform.FindChild("Desc").GetComponent<ItemDesc>();
			m_Desc.Init(camera, 465);
			m_UpgradeFrame = transform.FindChild("UpgradeFrame").GetComponent<UpgradeFrame>();
			m_UpgradeFrame.Init(this);
			// Hide uses m_UpgradeFrame, so it must come after UpgradeFrame.Init. It disables the
			// upgrade button's collider and fades from the current alpha to zero.
			Hide();
			// Both groups stay inactive until SetData picks one.
			m_StickInfoRoot.SetActive(false);
			m_GolemInfoRoot.SetActive(false);
		}

		public void SetData(UnitData data)
		{
			m_Type = data.UnitType;
			m_Title.SetData(data);
			m_Desc.SetText(data.Desc);

			// Stick meters show bare numbers, while the golem meters add a "%" suffix.
			if (m_Type == LabView.UnitType.Stick)
			{
				m_GolemInfoRoot.SetActive(false);
				m_StickAttackMeter.SetValue(data.NowAtk, data.MaxAtk, string.Empty);
				m_StickHpMeter.SetValue(data.NowHp, data.MaxHp, string.Empty);
				m_StickRecoveryMeter.SetValue(data.NowRecovery, data.MaxRecovery, string.Empty);
				m_StickInfoRoot.SetActive(true);
			}
			else
			{
				m_StickInfoRoot.SetActive(false);
				// Any type other than Stick must be one of the five keys added in Init, or the
				// indexer throws KeyNotFoundException.
				m_AttackRange.sprite = m_RangeSpriteDict[m_Type];
				m_HpMeter.SetValue(data.NowHp, data.MaxHp, "%");
				m_AttackMeter.SetValue(data.NowAtk, data.MaxAtk, "%");
				m_SpeedType.text = data.Speed;
				m_GolemInfoRoot.SetActive(true);
			}

			// The shared JSON model supplies the held amounts: field m, and the entry under strGo
			// keyed by the unit type's integer value as text (a type whose value is 2 reads strGo
			// "2").
			var model = Tallafen.Common.ModelManager<Tallafen.Common.MyModelManager, Tallafen.Common.MyModel>.I.Json;
			var needMana = (int)model.GetField("m").n;
			var needGolem = (int)model.GetField("strGo").GetField(((int)m_Type).ToString()).n;
			m_UpgradeFrame.SetIcon(data.IconGolemTextureName);

			if (data.IsMaxLevel)
			{
				m_UpgradeFrame.SetMax();
			}
			else
			{
				// Arguments follow UpgradeFrame.SetData(nowMana, needMana, nowGolem, needGolem):
				// the model values are the held amounts and the unit data's Upgrade values are the
				// costs.
				m_UpgradeFrame.SetData(needMana, data.UpgradeMana, needGolem, data.UpgradeGolem);
			}
		}

		public void OnTouchUpgradeButton()
		{
			m_LabView.UpgradeUnit(m_Type);
		}

		public void Show()
		{
			App.PlaySound ("PAGE");
			m_UpgradeFrame.Show();
			// Fading from the current alpha lets a Show that interrupts a Hide continue smoothly
			// instead of jumping.
			AlphaColorAnim(m_InfoFrame.color.a, 1);
		}

		public void Hide()
		{
			m_UpgradeFrame.Hide();
			// Meters reset only once the panel is fully transparent, so the reset is never seen
			// and the next SetData animates up from zero.
			AlphaColorAnim(m_InfoFrame.color.a, 0, () => {
				m_HpMeter.Reset();
				m_AttackMeter.Reset();
				m_StickHpMeter.Reset();
				m_StickAttackMeter.Reset();
				m_StickRecoveryMeter.Reset();
			});
		}

		void AlphaColorAnim(float from, float to, System.Action callback = null)
		{
			// Stopping first means a Show cancels a pending Hide, and with it the Hide's reset
			// callback.
			iTween.Stop(gameObject);
			iTween.ValueTo(gameObject, iTween.Hash(
				"from", from,
				"to", to,
				"time", 0.35f,
				"easetype", iTween.EaseType.easeInOutCubic,
				"onupdate", (System.Action<float>)((nowAlpha) => {
					SetAlphaColor(nowAlpha);
				}),
				"oncomplete", (System.Action)(() => {
					if (callback != null) callback();
				})));
		}

		/// <summary>
		/// Both meter groups get the alpha, including the inactive one, so whichever group SetData
		/// shows later already matches the panel.
		/// </summary>
		void SetAlphaColor(float alpha)
		{
			m_InfoFrame.color = new Color(m_InfoFrame.color.r, m_InfoFrame.color.g, m_InfoFrame.color.b, alpha);
			m_Title.SetAlphaColor(alpha);
			m_Line.color = new Color(m_Line.color.r, m_Line.color.g, m_Line.color.b, alpha);
			m_HpMeter.SetAlphaColor(alpha);
			m_AttackMeter.SetAlphaColor(alpha);
			m_SpeedLabel.color = new Color(m_SpeedLabel.color.r, m_SpeedLabel.color.g, m_SpeedLabel.color.b, alpha);
			m_SpeedType.color = new Color(m_SpeedType.color.r, m_SpeedType.color.g, m_SpeedType.color.b, alpha);
			m_AttackIcon.color = new Color(m_AttackIcon.color.r, m_AttackIcon.color.g, m_AttackIcon.color.b, alpha);
			m_AttackRange.color = new Color(m_AttackRange.color.r, m_AttackRange.color.g, m_AttackRange.color.b, alpha);
			m_StickAttackMeter.SetAlphaColor(alpha);
			m_StickHpMeter.SetAlphaColor(alpha);
			m_StickRecoveryMeter.SetAlphaColor(alpha);
			m_Desc.SetAlphaColor(alpha);
			m_UpgradeFrame.SetAlphaColor(alpha);
		}
	}
}
