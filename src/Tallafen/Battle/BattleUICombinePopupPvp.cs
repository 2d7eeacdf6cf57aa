/*
 * Shows the PvP combine popup: it fills up to five thumbnail slots with own-side, uncombined,
 * living units and lets the player pick how many to merge, up to a limit taken from the combine
 * gauge. The first unit picked becomes the base, and each pick re-runs UnitCombiner's lottery so
 * the popup can preview the resulting type, skill and stats. Selection count, masks, button
 * sprites and m_MainUnit are shared state that SelectChara, OnTouchAllRelease and
 * RefreshListAfterDeadMember keep in step. Update re-reads the gauge every frame, and
 * OnTouchCombine passes the previewed result to the battle controller.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using Tallafen.Common;

namespace Tallafen.Battle
{
    public class BattleUICombinePopupPvp : BattleUICombinePopup
    {
        /// <summary>
        /// Shown together with the OK button's on sprite when a combine becomes possible, and
        /// hidden when it no longer is.
        /// </summary>
        [SerializeField]
        private GameObject m_CombineButtonEffect;

        public override void Show()
        {
            m_CombineTypeIcon.sprite = null;
            m_CombineSkillName.sprite = null;
            m_CombineSkillType.sprite = null;
            ResetHpAtk();

            m_IsTouched = false;
            m_Button.sprite = m_ButtonOff;

            // 同化可能キャラを設置.
            m_CharaPoints.ForEach((chara) =>
            {
                chara.Reset();
            });
            // Field units are sorted first, so Take(5) keeps them ahead of bench units and then
            // puts the five back in startNum order. Example: 3 field and 4 bench candidates give
            // all 3 field units plus the first 2 bench units in `units` order.
            IEnumerable<Unit> battleUnits = battleController.units.Where(u =>
                u.battleSide == battleController.battleData.ownSide
                && u.combineUnitNum == 1
                && u.hp > 0)
                .OrderByDescending(u => u.inField)
                .Take(5) //キャラポイント数まで.
                .OrderBy(u => u.startNum);
            int charaListCount = 0;
            foreach(Unit battleUnit in battleUnits)
            {
                Unit unit = battleUnit;
                // Slots past the last candidate stay in their reset state with no CurrentUnit, and
                // setNonPlayerButton masks them further down.
                m_CharaPoints[charaListCount].Init(ref unit, false);
                charaListCount++;
            }

            // The gauge is floored, so a gauge of 2.7 allows at most two units; the value also
            // indexes the m_Nums digit sprites.
            m_MaxCount = Mathf.FloorToInt(battleController.uiMain.BattleUICombineGauge.Gauge); //ゲージを参照して、最大同化数を決める.
            m_AllNum.sprite = m_Nums[m_MaxCount];
            // m_CurrentCount is not reset here and shows whatever the last selection left.
            m_SelectNum.sprite = m_Nums[m_CurrentCount];

            // コントローラー設定.
            battleController.UiController.AddEventDispatcher(m_UIEventDispatcher);
            battleController.UiController.AddEventDispatcher(m_BackButtonEventDispatcher);

            // 同化ポップアップを表示.
            gameObject.SetActive(true);

            // 同化対象マーキング.
            if(Unit.currentFollowUnits.Count == 1) //プレイヤーの追従キャラがいる場合.
            {
                // Starts at 1 because SelectChara takes a one-based slot index. The loop
                // enumerates the same lazy query again, so positions line up with the slots filled
                // above as long as `units` has not changed.
                charaListCount = 1;
                foreach(Unit battleUnit in battleUnits)
                {
                    if(battleUnit == Unit.currentFollowUnits[0])
                    {
                        SelectChara(charaListCount);
                        // Runs right after the selection so the preview shows the followed unit as
                        // the base.
                        SetCombineChara();
                        break;
                    }
                    charaListCount++;
                }
                // The count stays 0 if the followed unit was not among the candidates or its
                // thumbnail refused selection, so bench slots stay masked.
                if(m_CurrentCount <= 0)
                {
                    setHikaeMask(true);
                }
            }
            else //プレイヤーの追従キャラがいない場合.
            {
                m_MainUnit = null;
                setHikaeMask(true);
            }

            setNonPlayerButton();
        }

        private void Update()
        {
            RefreshMaxCount();
        }

        /// <summary>
        /// Only the stored limit and its number sprite change; units already selected are not
        /// re-masked or dropped when the limit shrinks.
        /// </summary>
        public void RefreshMaxCount()
        {
            int maxcount = Mathf.FloorToInt(battleController.uiMain.BattleUICombineGauge.Gauge); //ゲージを参照して、最大同化数を決める.
            if(m_MaxCount != maxcount)
            {
                m_MaxCount = maxcount;
                m_AllNum.sprite = m_Nums[m_MaxCount];
            }
        }

        /// <summary>
        /// Toggles one slot (one-based index) and keeps the count, the base unit, the masks and the
        /// OK button consistent. It returns early with no change on an empty slot or when the
        /// thumbnail refuses the toggle.
        /// </summary>
        public override void SelectChara(int index)
        {
            BattleUICombinePopup_CharaThumb chara = m_CharaPoints[index - 1]; //末尾が-1.
            if(chara.CurrentUnit == null)
            {
                return; //対象が空枠だったらなにもしない.
            }
            int prevCount = m_CurrentCount;
            if(chara.IsSelect()) //選択済
            {
                if(!chara.OnDeSelect())
                {
                    return;
                }

                // 非選択の対象のマスクを外す.
                m_CharaPoints.Where(c => !c.IsSelect()).Where(c => c.CurrentUnit != null).ToList().ForEach((obj) =>
                {
                    obj.Mask(false);
                    ChangeThumbnailSize(false, obj);
                });
                App.PlaySound("BATTLE_COMBINE_CHARA_DESELECT");

                m_CurrentCount--;

                // ベースキャラ返却.
                if(m_CurrentCount == 0)
                {
                    m_MainUnit = null;
                    setHikaeMask(true);
                    //ゲージ足りないキャラのマスクを元に戻す.
                    m_CharaPoints.Where(c => c.CurrentUnit != null).ToList().ForEach((obj) =>
                    {
                        if(obj.CurrentUnit.inField)
                        {
                            obj.setPvpWhiteButton();
                        }
                        else
                        {
                            obj.setPvpBlinkButton();
                        }
                    });
                }
                else
                {
                    m_CharaPoints.Where(c => c.CurrentUnit != null).Where(c => !c.IsSelect()).ToList().ForEach((obj) =>
                    {
                        obj.setPvpWhiteButton();
                    });
                }
                m_SelectNum.sprite = m_Nums[m_CurrentCount];

                // マスク.
                int selectNum = m_CharaPoints.Where(c => c.IsSelect()).Count();
                if(selectNum >= m_MaxCount)
                {
                    m_CharaPoints.Where(c => !c.IsSelect()).Where(c => c.CurrentUnit != null).ToList().ForEach((obj) =>
                    {
                        obj.Mask(true);
                    });
                }
            }
            else //非選択
            {
                // A pick is allowed only if it stays within the limit. Example: limit 2 with one
                // selected gives 1 + 1 <= 2, so it is accepted, and then 2 >= 2 masks the rest.
                int selectNum = m_CharaPoints.Where(c => c.IsSelect()).Count();
                if(selectNum + 1 <= m_MaxCount)
                {
                    if(!chara.OnSelect())
                    {
                        return;
                    }

                    // Once anything is selected, bench units are unmasked and back to full size.
                    setHikaeMask(false);
                    App.PlaySound("BATTLE_COMBINE_CHARA_SELECT");

                    m_CurrentCount++;
                    if(m_CurrentCount == 1)
                    {
                        // Only the first pick becomes the base; later picks never replace it.
                        m_MainUnit = chara.CurrentUnit; //ベースキャラは先頭.
                        battleController.uiMain.MiniMap.selectedUnit = m_MainUnit;
                        //ゲージ足りないキャラのマスクを外す必要はないから何もしない.
                        m_CharaPoints.Where(c => c.CurrentUnit != null).Where(c => !c.IsSelect()).ToList().ForEach((obj) =>
                        {
                            obj.setPvpWhiteButton();
                        });
                    }
                    m_SelectNum.sprite = m_Nums[m_CurrentCount];

                    // Stopping first makes the count-up animation restart from its beginning on
                    // each quick pick.
                    if(m_SelectNum.animation.IsPlaying("combine_popup_num_up"))
                    {
                        m_SelectNum.animation.Stop("combine_popup_num_up");
                    }
                    m_SelectNum.animation.Play("combine_popup_num_up");

                    // マスク.
                    if(selectNum + 1 >= m_MaxCount)
                    {
                        m_CharaPoints.Where(c => !c.IsSelect()).Where(c => c.CurrentUnit != null).ToList().ForEach((obj) =>
                        {
                            obj.Mask(true);
                            obj.setPvpBlinkButton();
                        });
                    }
                }
            }
            int currentCount = m_CurrentCount;

            // OKボタンを有効化/無効化
            if(currentCount == 2 && currentCount - prevCount > 0 || (currentCount >= 2 && currentCount <= m_MaxCount && currentCount - prevCount < 0))
            {
                m_Button.sprite = m_ButtonOn;
                m_CombineButtonEffect.SetActive(true);
            }
            else if(currentCount == 1 && currentCount - prevCount < 0)
            {
                m_Button.sprite = m_ButtonOff;
                m_CombineButtonEffect.SetActive(false);
            }
        }

        /// <summary>
        /// Builds the combine preview from the current selection; with nothing selected it only
        /// clears the preview.
        /// </summary>
        public override void SetCombineChara()
        {
            if(m_CurrentCount == 0)
            {
                m_CombineTypeIcon.sprite = null;
                m_CombineSkillName.sprite = null;
                m_CombineSkillType.sprite = null;
                ResetHpAtk();
                return;
            }

            // 同化後の形態を決める.
            List<Unit> subUnits = new List<Unit>();
            // The base slot is itself selected, so the base unit is also in subUnits.
            IEnumerable<BattleUICombinePopup_CharaThumb> subCharaPoints = m_CharaPoints.Where(c => c.IsSelect());
            foreach(BattleUICombinePopup_CharaThumb subChara in subCharaPoints)
            {
                subUnits.Add(subChara.CurrentUnit);
            }
            // The lottery result is kept in m_CombineUnit; OnTouchCombine sends this same object
            // to the battle controller.
            m_CombineUnit = UnitCombiner.I.Lottery(m_MainUnit, subUnits);

            // アイコン情報を取得.
            m_CombineTypeIcon.sprite = UnitType.GetInstance().GetLargeSprite((int)m_CombineUnit.targetUnit.type);
            m_CombineSkillName.sprite = CombineSkillSprite.I.GetSkillName(m_CombineUnit.combineSkillData.CombineSkillId);
            m_CombineSkillType.sprite = CombineSkillSprite.I.GetSkillType(m_CombineUnit.combineSkillData.CombineSkillId);


            int i = 0;
            ResetHpAtk();
            // Each decimal digit picks a sprite from left to right. Example: attack 1250 gives
            // m_AtkSprite[1], [2], [5], [0] in m_AtkNums[0] to [3].
            foreach(char n in m_CombineUnit.combineBaseAttack.ToString().ToCharArray())
            {
                int num = System.Convert.ToInt16(n.ToString());
                m_AtkNums[i++].sprite = m_AtkSprite[num];
            }
            i = 0;
            foreach(char n in m_CombineUnit.combineMaxHpBase.ToString().ToCharArray())
            {
                int num = System.Convert.ToInt16(n.ToString());
                m_HpNums[i++].sprite = m_HpSprite[num];
            }
        }

        public override void OnTouchAllRelease()
        {
            // OrderBy on a bool puts false first, so the base slot is deselected last.
            IOrderedEnumerable<BattleUICombinePopup_CharaThumb> selectedCharas = m_CharaPoints
                .Where(c => c.IsSelect())
                .OrderBy(c => c.IsBaseUnit);
            foreach(BattleUICombinePopup_CharaThumb chara in selectedCharas)
            {
                chara.OnDeSelect();
                // One decrement per deselected slot, so a count that matched the selection ends at
                // 0.
                m_CurrentCount--;
            }

            // 初期値がないので全Mask表示.
            m_MainUnit = null;
            m_CharaPoints.ForEach((obj) =>
            {
                if(obj.CurrentUnit != null)
                {
                    if(obj.CurrentUnit.inField)
                    {
                        obj.Mask(false);
                        obj.setPvpWhiteButton();
                    }
                    else if(obj.IsHikae)
                    {
                        // setHikaeMask covers every bench slot, so it runs again for each bench
                        // slot met here.
                        setHikaeMask(true);
                        obj.setPvpBlinkButton();
                    }
                    else
                    {
                        obj.Mask(true);
                        obj.setPvpBlinkButton();
                    }
                }
            });

            // 各情報を初期化.
            m_CombineButtonEffect.SetActive(false);
            m_Button.sprite = m_ButtonOff;
            m_CombineTypeIcon.sprite = null;
            m_CombineSkillName.sprite = null;
            m_CombineSkillType.sprite = null;
            ResetHpAtk();

            // Shows 0 to match the cleared selection.
            m_SelectNum.sprite = m_Nums[0];
        }

        public override void OnTouchCombine()
        {
            // A combine needs at least two units and no more than the current gauge limit.
            if(m_CurrentCount < 2 || m_MaxCount < m_CurrentCount)
            {
                return;
            }
            // m_IsTouched blocks repeat taps until Show or RefreshListAfterDeadMember clears it.
            if(m_IsTouched)
            {
                return;
            }
            m_IsTouched = true;
            // The combined unit is placed at the base unit's position.
            battleController.Combine(m_CombineUnit, m_MainUnit.pos);
            Hide();
        }

        public override void OnTouchBack()
        {
            Hide();
            battleController.state = BattleController.State.InBattle;
        }

        /// <summary>
        /// Rebuilds the slot list after a unit dies and then restores the surviving selection. It
        /// remembers the base and the other selected units, releases everything, repopulates the
        /// slots as Show does, and selects them again.
        /// </summary>
        public override void RefreshListAfterDeadMember(Unit deadUnit)
        {
            List<BattleUICombinePopup_CharaThumb> selectedCharas = m_CharaPoints.Where(c => c.IsSelect())
                .Where(c => c.CurrentUnit != deadUnit)
                .ToList();
            List<Unit> selectedUnits = new List<Unit>();
            foreach(BattleUICombinePopup_CharaThumb chara in selectedCharas)
            {
                selectedUnits.Add(chara.CurrentUnit);
            }

            Unit baseUnit = null;
            BattleUICombinePopup_CharaThumb baseChara = null;
            // If the base was the unit that died, no selection is kept at all.
            if(selectedCharas.Where(c => c.IsBaseUnit).Count() == 0)
            {
                selectedCharas = new List<BattleUICombinePopup_CharaThumb>();
                selectedUnits = new List<Unit>();
            }
            else
            {
                baseUnit = selectedCharas.Where(c => c.IsBaseUnit).First().CurrentUnit;
            }

            // 各情報を初期化.
            OnTouchAllRelease();
            battleController.uiMain.MiniMap.ForceHideCharaThumb();

            // 各情報を初期化.
            m_CombineTypeIcon.sprite = null;
            m_CombineSkillName.sprite = null;
            m_CombineSkillType.sprite = null;
            ResetHpAtk();

            m_IsTouched = false;
            m_Button.sprite = m_ButtonOff;

            // 同化可能キャラを設置.
            m_CharaPoints.ForEach((chara) =>
            {
                chara.Reset();
            });
            // Same candidate query as Show; units whose hp is 0 or below are left out.
            IEnumerable<Unit> battleUnits = battleController.units.Where(u =>
                u.battleSide == battleController.battleData.ownSide
                && u.combineUnitNum == 1
                && u.hp > 0)
                .OrderByDescending(u => u.inField)
                .Take(5) //キャラポイント数まで.
                .OrderBy(u => u.startNum);
            int charaListCount = 0;
            foreach(Unit battleUnit in battleUnits)
            {
                Unit unit = battleUnit;
                m_CharaPoints[charaListCount].Init(ref unit, false);
                charaListCount++;
            }

            m_MaxCount = Mathf.FloorToInt(battleController.uiMain.BattleUICombineGauge.Gauge); //ゲージを参照して、最大同化数を決める.
            m_AllNum.sprite = m_Nums[m_MaxCount];
            m_SelectNum.sprite = m_Nums[m_CurrentCount];

            // ミニマップ対象表示.
            battleController.uiMain.MiniMap.ShowCharaThumb();

            // 同化ポップアップを表示.
            gameObject.SetActive(true);

            // マスク処理.
            m_CharaPoints.Where(c => c.CurrentUnit != null).ToList().ForEach((obj) =>
            {
                if(obj.CurrentUnit.inField)
                {
                    obj.Mask(false);
                    obj.setPvpWhiteButton();
                }
                else
                {
                    obj.Mask(true);
                    obj.setPvpBlinkButton();
                    ChangeThumbnailSize(true, obj);
                }
            });
            setNonPlayerButton();

            // 再選択.
            if(baseUnit != null)
            {
                // First throws an InvalidOperationException if no slot holds the unit.
                baseChara = m_CharaPoints
                    .Where(c => c.CurrentUnit == baseUnit)
                    .First();
                int baseCount = m_CharaPoints.IndexOf(baseChara);
                // The base is selected first, so the count becomes 1 and it becomes m_MainUnit
                // again. The others follow and each still has to pass the limit check.
                SelectChara(baseCount + 1);
                foreach(Unit su in selectedUnits)
                {
                    if(su == baseUnit)
                    {
                        continue;
                    }
                    BattleUICombinePopup_CharaThumb selectedChara = m_CharaPoints
                        .Where(c => c.CurrentUnit == su)
                        .First();
                    int selectedCount = m_CharaPoints.IndexOf(selectedChara);
                    SelectChara(selectedCount + 1);
                }
            }
        }

        /// <summary>
        /// Masked bench slots are shrunk to 0.8 scale; unmasked ones get full size back.
        /// </summary>
        private void setHikaeMask(bool i_Mask)
        {
            m_CharaPoints.Where(c => c.CurrentUnit != null)
                .Where(c => c.IsHikae)
                .ToList()
                .ForEach((obj) =>
                {
                    obj.Mask(i_Mask);
                    if(i_Mask)
                    {
                        ChangeThumbnailSize(true, obj);
                    }
                    else
                    {
                        ChangeThumbnailSize(false, obj);
                    }

                });
        }

        /// <summary>
        /// Empty slots are masked, set to blinking and kept at full size.
        /// </summary>
        private void setNonPlayerButton()
        {
            m_CharaPoints.Where(c => c.CurrentUnit == null).ToList().ForEach((obj) =>
            {
                obj.Mask(true);
                obj.setPvpBlinkButton();
                ChangeThumbnailSize(false, obj);
            });
        }

        private void ChangeThumbnailSize(bool i_size, BattleUICombinePopup_CharaThumb i_obj)
        {
            if(i_size)
            {
                // The mask height is measured before and after scaling, in world units. Example: a
                // height of 100 that becomes 80 gives a difference of 20, so the slot moves up by
                // 10.
                float DifferenceHeight = i_obj.getMask().bounds.size.y; //差分用の変数.
                i_obj.transform.SetLocalScale(0.8f, 0.8f, 1f);
                DifferenceHeight -= i_obj.getMask().bounds.size.y;
                Tallafen.Common.TransformWrapper.SetPositionY(i_obj.transform, i_obj.transform.position.y + (DifferenceHeight / 2));

                i_obj.setPvpBlinkButton();
            }
            else
            {
                i_obj.transform.SetLocalScale(1f, 1f, 1f);
                // Scale 1 and local y 0 undo the shift the shrink branch applied.
                Tallafen.Common.TransformWrapper.SetLocalPositionY(i_obj.transform, 0);
            }
        }
    }
}
