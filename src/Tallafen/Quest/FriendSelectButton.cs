/*
 * Shows a friend entry in the helper list. Show instantiates a character thumbnail, writes the
 * name, HP, attack and formatted skill texts, marks mutual or follow status, and builds a 3D unit
 * model under m_GolemModelParent. Pressing plays the default animation. CallBackAnimation then
 * stores the friend in the current QuestContext and, depending on the selected battle type, closes
 * the matching popup and moves the owning list view to the party state. CreateModelGolem copies
 * this object's layer onto the model and all its descendants, then applies per-type position
 * tweaks.
 */
using System;
using UnityEngine;
using Tallafen.Common;
using Tallafen.Battle;

namespace Tallafen.Quest
{
    public sealed class FriendSelectButton : QuestObjectBase,IQuestButton {
        [SerializeField]
	    private CharaThumbCommon m_charaThumbPrefab;
	    /// <summary>
	    /// Each Show call instantiates a new thumbnail as a child of this object.
	    /// </summary>
	    private CharaThumbCommon m_charaThumb;
        [SerializeField]
        private AutoResizeTextMesh m_CharaName;
        [SerializeField]
        private TextMesh m_Hp;
        [SerializeField]
        private TextMesh m_Atk;
        [SerializeField]
        private TextMesh m_Skill;
        [SerializeField]
        private TextMesh m_SkillGattai;
        [SerializeField]
        private GameObject m_followIcon;
        [SerializeField]
        private GameObject m_mutualIcon;
        
        [SerializeField]
        private GameObject m_GolemModelParent;

        /// <summary>
        /// Assigned only at the end of Show; CallBackAnimation hands this value to the quest
        /// context as the selected friend.
        /// </summary>
        public QuestController.FriendInfo FriendInfo {
            get;
            private set;
        }

#region callbacks
        public void Show( QuestController.FriendInfo friendInfo, bool packingData = false ) {
            m_charaThumb = Instantiate( m_charaThumbPrefab) as CharaThumbCommon;
            m_charaThumb.transform.parent = gameObject.transform;
            // The thumbnail sits at a fixed local offset and is scaled to 0.8.
            m_charaThumb.transform.localPosition = new Vector3 (-95, -70, -350);
            m_charaThumb.SetScale (0.8f);

            // キャラサムネ表示（FriendInfoが継承しているのでそのまま渡せる）
            m_charaThumb.ShowChara (friendInfo, packingData);
            m_charaThumb.ShowLevel();

            // 友人情報を表示する
            m_CharaName.SetText( friendInfo.name );
            m_Hp.text = friendInfo.hp.ToString();
            m_Atk.text = friendInfo.atk.ToString();
            // The translated template receives the skill name and skill level as format arguments
            // 0 and 1.
            m_Skill.text = string.Format( Util.Translate("QUEST_TEMPLATE_SKILL"), friendInfo.skillName, friendInfo.skillLv );
            m_SkillGattai.text = string.Format( Util.Translate("QUEST_TEMPLATE_GATTAI_SKILL"), friendInfo.skillGattaiName );

            // Mutual takes precedence: a friend that is both mutual and followed shows only the
            // mutual icon, and a friend that is neither shows no icon. Icons are only ever
            // switched on here.
            if( friendInfo.isMutual )
            {
                m_mutualIcon.SetActive( true );
            }
            else if ( friendInfo.isFriend )
            {
                m_followIcon.SetActive( true );
            }

            //キャラモデルを生成して表示。
            CreateModelGolem( (Unit.Type)friendInfo.type, friendInfo.unitLevel);
            FriendInfo = friendInfo;
        }

        protected override void OnSelect()
        {
            if ( !animation.IsPlaying( ButtonAnimationName.Default.ToString() ) )
            {
                App.PlaySound("SELECT", 1f, false);

                animation.Play( ButtonAnimationName.Default.ToString() );
            }
        }

        /// <summary>
        /// あるボタンを押したときに発動する
        /// </summary>
        public void CallBackAnimation()
        {
            // The friend is stored on the QuestContext returned by QuestManager before any view
            // transition.
            QuestContext qtx = QuestManager.I.GetContextByType();
            qtx.SelectedFriendUser = FriendInfo;

            switch( qtx.SelectedBattleType )
            {
                case BattleType.SINGLE:
                    // For single battles, the view type depends on the controller state: the
                    // guerrilla list in GUERRILLA_LIST, otherwise the quest list.
                    if ( dex.Controller.CurrentState() == QuestController.State.GUERRILLA_LIST )
                    {
                        ((GuerrillaListView)dex).GetLevelListController().ClosePopup();
                        ((GuerrillaListView)dex).ChangeStateToParty();
                    }
                    else
                    {
                        ((QuestListView)dex).GetStageListController().ClosePopup();
                        ((QuestListView)dex).ChangeStateToParty();
                    }
                    break;
                case BattleType.EVENT:
                    ((EventListView)dex).GetEventController().ClosePopup();
                    ((EventListView)dex).ChangeStateToParty();
                    break;
                // Cooperation and PvP only store the friend and change no view.
                case BattleType.COOPERATION:
                    break;
                case BattleType.PVP:
                    // 現時点でここは無いはず
                    break;
            }
            
        }
#endregion

        /// <summary>
        /// キャラの戦闘モデルをつくる。
        /// </summary>
        public void CreateModelGolem(Unit.Type type , int level)
        {
            Tallafen.Battle.UnitModelParameter param = new Battle.UnitModelParameter
            {
                side = BattleSide.Own,
                baseType = type,
                level = level,
            };
            // The model is generated for the own side with the friend's unit type and level.
            GameObject go = Battle.UnitModelGenerator.I.Generate(param);

            //レイヤーを揃える
            go.layer = gameObject.layer;
            // The recursion visits only children, so the root's layer is set on the line before.
            ChangeLayersRecursively(go.transform, gameObject.layer);
            go.transform.parent = m_GolemModelParent.transform;
            go.transform.localPosition = Vector3.zero;
            go.transform.localEulerAngles = Vector3.zero;
            go.transform.localScale = Vector3.one;

            // The model object is named after the unit type enum value.
            go.name = type.ToString();

            // キャラごとの表示位置の調整
            switch( type )
            {
                case Unit.Type.Angel:
                    // These cases override the zero position set above. For example, Dragon moves
                    // 0.07 right and turns 40° about Y; all other types stay at the origin.
                    go.transform.localPosition = Vector3.down * 0.35f;
                    break;
                case Unit.Type.Magician:
                    go.transform.localPosition = Vector3.down * 0.14f;
                    break;
                case Unit.Type.Dragon:
                    go.transform.localPosition = Vector3.right * 0.07f;
                    go.transform.localEulerAngles = Vector3.up * 40f;
                    break;
            }
        }

        /// <summary>
        /// １つのゲームオブジェクトの全てのChildのレイヤーを 指定したレイヤーに変更する
        /// </summary>
        /// <param name="trans">対象</param>
        /// <param name="layer">レイヤー番号</param>
        private void ChangeLayersRecursively(Transform trans, int layer)
        {
            // Depth-first: each child is set, then its own children, down the whole hierarchy.
            int childCount = trans.childCount;
            for (int i = 0; i < childCount; i++)
            {
                Transform child = trans.GetChild (i);
                child.gameObject.layer = layer;
                ChangeLayersRecursively (child, layer);
            }
        }

        public void HideGolem()
        {
            // Deactivates the model's parent without destroying the model; the null check covers
            // an unassigned parent.
            if( m_GolemModelParent != null )
            {
                m_GolemModelParent.SetActive (false);
            }

        }
    }
}
