/*
 * Represents one footer slot's character. It holds the character's stats from the data, its
 * thumbnail sprite and a child FooterLargeChara that shows the enlarged image. CharaController
 * calls Init with the slot id and then SetData; touches go back to the controller, which then
 * calls SetPosition, ShowLargeChara and HideLargeChara. OnGetExp counts down m_NextLevelUpCount
 * and tells the large image whether this exp crossed a level. The thumbnail is cleared while the
 * large image is shown, and it turns white again when the image is hidden or the exp clip ends.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Farm
{
    public class FooterChara : MonoBehaviour
    {
        /// <summary>
        /// ユニットの属性
        /// </summary>
        public enum UnitType
        {
            Fencer = 1,
            Magician = 2,
            Angel = 3,
            Devil = 4,
            Dragon = 5,
        }

        // プロパティ.
        private int m_Rarity;
        private UnitType m_UnitType;
        private string m_CharaName;
        private string m_CharaGreets;
        private int m_CharaLevel;
        private int m_CharaHp;
        private int m_CharaAtk;

        private int m_CharaImgId;
        private int m_UserCharaId;
        /// <summary>
        /// Number of exp pickups still needed before the next level, derived in SetData.
        /// </summary>
        private int m_NextLevelUpCount;
        public int Rarity { get { return m_Rarity; } }
        public UnitType UType { get { return m_UnitType; } set { m_UnitType = value; } }
        public string CharaName { get { return m_CharaName; } set { m_CharaName = value; } }
        public string CharaGreets { get { return m_CharaGreets; } set { m_CharaGreets = value; } }
        public int CharaLevel { get { return m_CharaLevel; } set { m_CharaLevel = value; } }
        public int CharaHp { get { return m_CharaHp; } set { m_CharaHp = value; } }
        public int CharaAtk { get { return m_CharaAtk; } set { m_CharaAtk = value; } }

        public int CharaImgId { get { return m_CharaImgId; } }
        public int UserCharaId { get { return m_UserCharaId; } }
        public int NextLevelUpCount { get { return m_NextLevelUpCount; } }


        CharaController m_Controller;
        public CharaController CharaController { get { return m_Controller; } }

        /// <summary>
        /// This slot's index in the controller's list, compared against the selected index in
        /// SetPosition.
        /// </summary>
        private int m_Id;
        private SpriteRenderer m_Sprite;
        private Transform m_SpriteTrans;
        private Sprite m_ThumbSprite;
        public Sprite ThumbSprite { get { return m_ThumbSprite; } }

        private Sprite m_LargeCharaSprite;
        public Sprite LargeCharaSprite { get { return m_LargeCharaSprite; } }

        private readonly float SLIDE_LENGTH = 34f;

        [SerializeField]
        private GameObject m_FooterLargeCharaPrefab;
        private FooterLargeChara m_LargeChara;

        public void Init(CharaController controller, int id)
        {
            m_Controller = controller;
            m_Id = id;
            m_Sprite = transform.FindChild("LongThumb").GetComponent<SpriteRenderer>();
            m_SpriteTrans = m_Sprite.transform;

            GameObject largeCharaObj = (GameObject)Instantiate(m_FooterLargeCharaPrefab);
            largeCharaObj.transform.parent = transform;
            // The large image sits at this slot's x and the controller's y, one unit lower on z.
            largeCharaObj.transform.position = new Vector3(transform.position.x, m_Controller.transform.position.y, transform.position.z - 1f);
            m_LargeChara = largeCharaObj.GetComponent<FooterLargeChara>();
            m_LargeChara.Init(this);
        }

        public void SetData(JSONObject data)
        {
            if (data == null)
            {
                // 空いている時の処理
                GetComponent<Collider>().enabled = false;
                return;
            }

            m_UserCharaId = (int)data.GetField("id").n;
            m_CharaLevel = (int)data.GetField("lv").n;
            m_CharaHp = (int)data.GetField("hp").n;
            m_CharaAtk = (int)data.GetField("atk").n;

            JSONObject charaObj = data.GetField("chara");
            // The cast binds to the number before the division, so the division is an integer one
            // and truncates: r = 35 gives a rarity of 3.
            m_Rarity = (int)charaObj.GetField("r").n / 10;
            m_UnitType = (UnitType)(int)charaObj.GetField("type").n;
            m_CharaName = charaObj.GetField("nm").str;
            m_CharaGreets = charaObj.GetField("greets").str;
            m_CharaImgId = (int)charaObj.GetField("cIId").n;

            int nextExp = (int)data.GetField("nExp").n;
            int exp = (int)data.GetField("exp").n;
            // The level is split into five steps of nExp * 0.2. With nExp 100 and exp 40, 40 / 20
            // = 2, which gives 3. With exp 50, 5 - 2.5 = 2.5, which truncates to 2.
            m_NextLevelUpCount = (int)(5 - exp / (nextExp * 0.2f));

            m_Sprite.sprite = CharaManager.I.GetCharaThumbBigSpriteFromCharacters(m_CharaImgId);
            m_ThumbSprite = CharaManager.I.GetCharaThumbSpriteFromCharacters(m_CharaImgId);
            m_LargeChara.SetSprite(m_CharaImgId);
        }

        public void SetColor(Color color)
        {
            m_Sprite.color = color;
        }

        public void OnTouch()
        {
            m_Controller.OnTouchChara(m_Id);
        }

        public void OnGetExp(int expCount)
        {
            bool isLevelUp = false;
            // Counting stops at zero or below, so only the call that crosses zero reports a level
            // up. With 2 left and an expCount of 3, the count becomes -1 and a level up is
            // reported; later calls report none.
            if (m_NextLevelUpCount > 0)
            {
                m_NextLevelUpCount -= expCount;
                if (m_NextLevelUpCount <= 0)
                {
                    isLevelUp = true;
                }
            }
            m_LargeChara.GetExp(isLevelUp);
        }

        public Vector3 WorldPosition()
        {
            // The returned point is raised by the world height of the thumbnail's bounds, and
            // CharaExpEffect flies toward it.
            return transform.position + Vector3.up * m_Sprite.bounds.size.y;
        }

        public void ResetPosition()
        {
            SlideAnim(0f);
        }

        public void SetPosition(int index)
        {
            // Slots after the selected one slide right by SLIDE_LENGTH, earlier slots slide left,
            // and the selected slot returns to 0.
            if (index < m_Id)
            {
                SlideAnim(SLIDE_LENGTH);
            }
            else if (index == m_Id)
            {
                SlideAnim(0f);
            }
            else
            {
                SlideAnim(-SLIDE_LENGTH);
            }
        }

        private void SlideAnim(float slideLen)
        {
            // Stops any slide that is still running, so a new slide starts from the sprite's
            // current offset.
            iTween.Stop(gameObject);

            Vector3 beforePos = m_SpriteTrans.localPosition;

            iTween.ValueTo(gameObject, iTween.Hash(
                              "from", beforePos,
                              "to", Vector3.right * slideLen,
                              "time", 0.04f,
                              "easetype", iTween.EaseType.easeOutCubic,
                              "onupdate", (System.Action<Vector3>)((Vector3 nowPos) =>
            {
                m_SpriteTrans.localPosition = nowPos;
            })));
        }

        public void ShowLargeChara(bool showBalloon)
        {
            m_LargeChara.Show(showBalloon);
            App.PlaySound("FARM_FOOTER_CHARA_SELECT");
            // The footer thumbnail turns transparent while its large image is up.
            SetColor(Color.clear);
        }

        public void HideLargeChara(bool isAnim)
        {
            SetColor(Color.white);
            m_LargeChara.Hide(isAnim);
        }

    }
}
