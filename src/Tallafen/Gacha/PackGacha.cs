/*
 * Prepares the pack-draw animation for a list of drawn characters. Init stores the list, then for
 * each character switches on the rarity-coloured child of every door, energy and appearance effect
 * in that character's slot. It also puts the character's full image into that slot's material.
 * Index 10 uses the separate finish set instead of m_Charas.
 */
using UnityEngine;
using System.Collections.Generic;

using Tallafen.Gacha.Data;
using Tallafen.Common;

namespace Tallafen.Gacha
{
    public class PackGacha : MonoBehaviour
    {
        #region データ定義
        /// <summary>
        /// Effect objects for one ordinary slot, each holding one child per rarity colour.
        /// </summary>
        [System.Serializable]
        public class PackChara
        {
            public GameObject DoorDoor;
            public GameObject DoorEnergyBall;
            public GameObject DoorEnergyBurst;
            public GameObject AppearEnergyBurst;
            public GameObject AppearChara;
        }
        /// <summary>
        /// Effect objects for the final slot (index 10), with the same one-child-per-rarity layout.
        /// </summary>
        [System.Serializable]
        public class PackCharaFinish
        {
            public GameObject intro;
            public GameObject finish;
            public GameObject energyBall;
            public GameObject energyBurst;
            public GameObject chara;
        }
        #endregion
        #region SerializedField
        [SerializeField]
        private PackChara[] m_Charas;
        [SerializeField]
        private PackCharaFinish m_FinshChara;
        /// <summary>
        /// One material per slot, indexed like m_CharaList, that receives the character texture.
        /// </summary>
        [SerializeField]
        private Material[] m_CharaMaterial;
        #endregion
        
        private List<Chara> m_CharaList;

        public void Init(List<Chara> charaList)
        {
            m_CharaList = charaList;
            SetStatus();
        }





        void SetStatus()
        {
            for (int i = 0; i < m_CharaList.Count; i++)
            {
                Chara chara = m_CharaList[i];
                // Maps rarity to a child index: Rarity 20 gives 0, 30 gives 1 and 40 gives 2.
                int rarity = (int)Mathf.FloorToInt(chara.Rarity / 10) - 2;

                //ロゴの色をきめる。ドア、光、画面の光
                //演出
                if (i == 10)
                {
                    m_FinshChara.intro.transform.GetChild(rarity).gameObject.SetActive(true);
                    m_FinshChara.finish.transform.GetChild(rarity).gameObject.SetActive(true);
                    m_FinshChara.energyBall.transform.GetChild(rarity).gameObject.SetActive(true);
                    m_FinshChara.energyBurst.transform.GetChild(rarity).gameObject.SetActive(true);
                    m_FinshChara.chara.transform.GetChild(rarity).gameObject.SetActive(true);
                }
                else
                {
                    // Slots 0 to 9 read m_Charas at the same index, so the array must cover every
                    // such index in the list.
                    m_Charas[i].DoorDoor.transform.GetChild(rarity).gameObject.SetActive(true);
                    m_Charas[i].DoorEnergyBall.transform.GetChild(rarity).gameObject.SetActive(true);
                    m_Charas[i].DoorEnergyBurst.transform.GetChild(rarity).gameObject.SetActive(true);
                    m_Charas[i].AppearEnergyBurst.transform.GetChild(rarity).gameObject.SetActive(true);
                    m_Charas[i].AppearChara.transform.GetChild(rarity).gameObject.SetActive(true);
                }
                DrawChara(chara, i);
            }
        }

        void DrawChara(Chara chara, int num)
        {
            // Any load failure, including a missing material slot, is swallowed so the remaining
            // slots still get their textures.
            try{
                m_CharaMaterial[num].mainTexture = AstHelper.LoadFromCharaAsTexture2D(Ast.Characters, chara.ImageId, AstHelper.CharactersType.Full);
            }
            catch{
            }
            
        }
        
        
    }
}
