/*
 * Builds the farm footer: one FooterChara for each slot transform, a shared CharaBalloon and two
 * background tiles. It also tracks which footer character is enlarged. Init must run first, and it
 * wires the balloon before it creates the footer characters, because each character's large image
 * reads the controller's balloon during its own Init. Touches arrive from FooterChara through
 * OnTouchChara, which shows the chosen character's large image and slides its neighbours and the
 * tiles aside; OnRelease undoes this. SetCharaData feeds data to each slot by its position.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Tallafen.Farm
{
    public class CharaController : MonoBehaviour
    {
        [SerializeField]
        private Transform[] m_FooterCharaTransList;

        [SerializeField]
        private GameObject m_FooterCharaPrefab;

        /// <summary>
        /// Matches m_FooterCharaTransList by index: entry i is the character spawned under slot
        /// transform i and was given id i.
        /// </summary>
        private FooterChara[] m_FooterCharaList;

        // 背景画像
        private BackTile m_RightTile;
        private BackTile m_LeftTile;

        // 表示中のキャラ
        private int m_CurrentId;

        // プロパティ
        private CharaBalloon m_CharaBalloon;
        private FarmView m_FarmView;
        public CharaBalloon CharaBalloon { get { return m_CharaBalloon; } }
        public FarmView FarmView { get { return m_FarmView; } }

        public void Init(FarmView farmView)
        {
            m_FarmView = farmView;

            // The balloon is set up before the loop below because FooterLargeChara.Init takes it
            // from this controller.
            m_CharaBalloon = transform.FindChild("CharaBalloon").GetComponent<CharaBalloon>();
            m_CharaBalloon.Init(m_FarmView.Camera);

            m_CurrentId = -1;

            m_FooterCharaList = new FooterChara[m_FooterCharaTransList.Length];
            for (var i = 0; i < m_FooterCharaTransList.Length; ++i)
            {
                GameObject footerCharaObj = Instantiate(m_FooterCharaPrefab, m_FooterCharaTransList[i].position, m_FooterCharaTransList[i].rotation) as GameObject;
                // Parenting after Instantiate keeps the spawned object at the slot's world
                // position and rotation.
                footerCharaObj.transform.parent = m_FooterCharaTransList[i];
                m_FooterCharaList[i] = footerCharaObj.GetComponent<FooterChara>();
                m_FooterCharaList[i].Init(this, i);
            }

            m_LeftTile = transform.FindChild("Background/LeftTile").GetComponent<BackTile>();
            m_LeftTile.Init();
            m_RightTile = transform.FindChild("Background/RightTile").GetComponent<BackTile>();
            m_RightTile.Init();
        }

        /// <summary>
        /// キャラのデータを設定する
        /// </summary>
        public void SetCharaData(Dictionary<int, JSONObject> data)
        {
            for (var i = 0; i < m_FooterCharaList.Length; ++i)
            {
                // Slot i reads key i + 1, so keys are 1-based: with three slots, keys 1, 2 and 3
                // are read. A missing key makes the Dictionary indexer throw, and a null value
                // leaves the slot empty with its collider off.
                m_FooterCharaList[i].SetData(data[i + 1]);
            }
        }

        /// <summary>
        /// キャラの情報を取得する
        /// </summary>
        public FooterChara GetFooterChara(int userCharaId)
        {
            for (var i = 0; i < m_FooterCharaList.Length; ++i)
            {
                // The first match wins, and the result is null when no slot holds that id.
                if (m_FooterCharaList[i].UserCharaId == userCharaId)
                {
                    return m_FooterCharaList[i];
                }
            }
            return null;
        }

        /// <summary>
        /// 選択中のフッターキャラのIDを解除する
        /// </summary>
        public void OnRelease()
        {
            // With nothing selected the method returns here, so the tiles are not reset either.
            if (m_CurrentId == -1)
            {
                return;
            }
            // Passing true hides the image with its hide animation.
            m_FooterCharaList[m_CurrentId].HideLargeChara(true);
            m_CurrentId = -1;

            for (var i = 0; i < m_FooterCharaList.Length; ++i)
            {
                m_FooterCharaList[i].ResetPosition();
            }
            m_LeftTile.ResetPosition();
            m_RightTile.ResetPosition();
        }

        /// <summary>
        /// フッターキャラにタッチしたら呼ばれる (FooterCharaから呼ばれる)
        /// </summary>
        public void OnTouchChara(int id)
        {
            // Touching the character that is already enlarged does nothing.
            if (m_CurrentId == id)
            {
                return;
            }
            if (m_CurrentId != -1)
            {
                // The previous selection is hidden at once, without its hide animation, before the
                // new one is shown.
                m_FooterCharaList[m_CurrentId].HideLargeChara(false);
            }
            m_CurrentId = id;

            for (var i = 0; i < m_FooterCharaList.Length; ++i)
            {
                // Each slot compares the chosen index with its own id: with id 2 chosen, slots 0
                // and 1 slide left, slot 2 stays and slot 3 slides right.
                m_FooterCharaList[i].SetPosition(m_CurrentId);
            }
            m_LeftTile.SetPosition(BackTile.Position.LEFT);
            m_RightTile.SetPosition(BackTile.Position.RIGHT);
            // Passing true lets the balloon open once the appear clip fires its event.
            m_FooterCharaList[m_CurrentId].ShowLargeChara(true);
        }

        public FooterChara FooterChara(int index){
            return m_FooterCharaList [index];
        }
    }
}
