/*
 * Drives the shop board for the mole weapon slot. The slot is either empty, showing the default
 * "MolePlus" icon and a translated title, or it holds a weapon with its icon, name and a countdown
 * shown both as text and as an hourglass. Init finds the child parts and calls RemoveWeapon, so
 * the board starts empty and hidden. ShopMainView then switches the slot with SetWeapon and
 * RemoveWeapon and feeds it the remaining time. Show, Hide and the touch callbacks behave like the
 * other item boards, except there is no refresh button.
 */
namespace Tallafen.Farm
{
    using UnityEngine;

    public class MainItemMoleWeapon : MonoBehaviour
    {
        private exSprite m_WoodBoard;
        private Collider m_Collider;
        private Animation m_Animation;

        private exSprite m_ItemBackTile;
        private exSprite m_ItemIcon;
        private exAtlas m_ItemIconAtlas;
        private exSpriteAnimation m_ItemIconAnimation;
        /// <summary>
        /// Set on the prefab. Supplies the "MolePlus" sprite for the empty slot, since farm item
        /// atlases are fetched only when a weapon is set.
        /// </summary>
        [SerializeField]
        private exAtlas m_ItemIconDefaultAtlas;
        private Tallafen.Common.AutoNewLineTextMesh m_Title;

        private RemainingTime m_MoleTime;
        private Hourglass m_Hourglass;

        private ShopMainView m_View;
        private Vector3 m_Origin;
        /// <summary>
        /// Becomes true in SetWeapon. Until then SetRemainingTime ignores every update.
        /// </summary>
        private bool m_IsEnableWeapon;

        /// <summary>
        /// Size limit for the icon's larger side, used by SetIcon when fitting weapon icons.
        /// </summary>
        private readonly float ICON_WIDTH = 120f;

        public void Init(ShopMainView view, Vector3 origin)
        {
            m_View = view;
            m_Origin = origin;
            transform.localPosition = m_Origin;

            Camera camera = m_View.ShopController.ShopView.Camera;

            m_WoodBoard = transform.FindChild("WoodBoard").GetComponent<exSprite>();
            m_WoodBoard.renderCamera = camera;
            m_Collider = m_WoodBoard.collider;
            m_Animation = m_WoodBoard.GetComponent<Animation>();

            m_ItemBackTile = m_WoodBoard.transform.FindChild("ItemBackTile").GetComponent<exSprite>();
            m_ItemBackTile.renderCamera = camera;
            m_ItemIcon = m_ItemBackTile.transform.FindChild("ItemIcon").GetComponent<exSprite>();
            m_ItemIcon.renderCamera = camera;
            m_ItemIconAnimation = m_ItemIcon.GetComponent<exSpriteAnimation>();
            m_Title = m_WoodBoard.transform.FindChild("Title").GetComponent<Tallafen.Common.AutoNewLineTextMesh>();
            // The title is set up with 260 before any text is placed in it.
            m_Title.Init(260);

            m_MoleTime = transform.FindChild("MoleTime").GetComponent<RemainingTime>();
            m_MoleTime.Init(camera);

            m_Hourglass = m_WoodBoard.transform.FindChild("Hourglass").GetComponent<Hourglass>();
            m_Hourglass.Init(camera);

            // Puts the empty-slot art in place and hides the countdown and the hourglass.
            RemoveWeapon();

            Hide(isAnim: false);
        }

        /// <summary>
        /// Both displays are updated from the same span. For example, 1 day 2 hours 3 minutes 4
        /// seconds reads "26:03:04" in the text.
        /// </summary>
        public void SetRemainingTime(System.TimeSpan span)
        {
            if (m_IsEnableWeapon == false) { return; }

            m_MoleTime.SetTime(span);
            m_Hourglass.SetTime(span);
        }

        public void RemoveWeapon()
        {
            // The default icon is shown at scale 1, which resets any scale a weapon icon left
            // behind.
            m_ItemIcon.SetSprite(m_ItemIconDefaultAtlas, m_ItemIconDefaultAtlas.GetIndexByName("MolePlus"));
            m_ItemIcon.scale = Vector2.one;
            m_MoleTime.SetActive(false);
            m_Hourglass.SetActive(false);

            m_Title.SetText(Util.Translate("FARM_SHOP_MOLE_WEAPON"));
        }

        /// <summary>
        /// Sets the icon, title and hourglass life time before the countdown parts are shown. The
        /// flag is set last, and it lets later SetRemainingTime calls through.
        /// </summary>
        public void SetWeapon(MoleItem item)
        {
            SetIcon(item.AtlasId, item.TextureName);
            m_Title.SetText(item.ItemName);
            m_Hourglass.SetLifeTime(item.LifeTimeHour);
            m_MoleTime.SetActive(true);
            m_Hourglass.SetActive(true);
            m_IsEnableWeapon = true;
        }

        /// <summary>
        /// Same lookup and fit as the other boards. A missing name is retried with "_1", and an
        /// icon whose larger side is 300 is scaled by 120 / 300 = 0.4.
        /// </summary>
        private void SetIcon(int atlasId, string textureName)
        {
            m_ItemIconAtlas = m_View.ShopController.ShopView.FarmController.GetAtlas(Ast.FarmItemAtlas, atlasId);
            if (m_ItemIconAtlas.GetIndexByName(textureName) == -1)
            {
                textureName += "_1";
            }
            m_ItemIcon.SetSprite(m_ItemIconAtlas, m_ItemIconAtlas.GetIndexByName(textureName));

            float orig = m_ItemIcon.width > m_ItemIcon.height ? m_ItemIcon.width : m_ItemIcon.height;
            if (orig > ICON_WIDTH)
            {
                m_ItemIcon.scale = Vector2.one * ICON_WIDTH / orig;
            }
            else
            {
                m_ItemIcon.scale = Vector2.one;
            }
        }

        /// <summary>
        /// Plays the clip if the icon already has it. Otherwise the clip is loaded from the farm
        /// item animation assets and added once, and a clip that can't be loaded plays nothing.
        /// </summary>
        private void PlayAnimation(string clipName)
        {
            foreach (var anim in m_ItemIconAnimation.animations)
            {
                if (anim.name == clipName)
                {
                    m_ItemIconAnimation.Play(clipName);
                    return;
                }
            }

            exSpriteAnimClip anim2 = AstHelper.LoadFromStringValue(Ast.FarmItemAnim, clipName) as exSpriteAnimClip;
            if (anim2 == null) { return; }
            m_ItemIconAnimation.AddAnimation(anim2);
            m_ItemIconAnimation.Play(clipName);
        }

        /// <summary>
        /// Only alpha changes on each part, so the RGB set elsewhere is kept.
        /// </summary>
        public void SetAlphaColor(float alpha)
        {
            m_WoodBoard.color = new Color(m_WoodBoard.color.r, m_WoodBoard.color.g, m_WoodBoard.color.b, alpha);
            m_ItemBackTile.color = new Color(m_ItemBackTile.color.r, m_ItemBackTile.color.g, m_ItemBackTile.color.b, alpha);
            m_ItemIcon.color = new Color(m_ItemIcon.color.r, m_ItemIcon.color.g, m_ItemIcon.color.b, alpha);
            m_Title.SetAlphaColor(alpha);
            m_MoleTime.SetAlphaColor(alpha);
            m_Hourglass.SetAlphaColor(alpha);
        }

        /// <summary>
        /// Starts 40 units below the origin and fades in over 0.25 seconds. With the origin at y
        /// -750, value 0.5 puts the board at y -770. The collider comes on only when the tween
        /// completes.
        /// </summary>
        public void Show(bool isAnim)
        {
            iTween.Stop(gameObject);
            if (isAnim == true)
            {
                Vector3 tmpPos = m_Origin + Vector3.down * 40f;
                transform.localPosition = tmpPos;
                iTween.ValueTo(gameObject,
                    iTween.Hash(
                        "from", 0f,
                        "to", 1f,
                        "time", 0.25f,
                        "easetype", iTween.EaseType.easeOutQuad,
                        "onupdate", (System.Action<float>)((nowValue) =>
                        {
                            SetAlphaColor(nowValue);
                            transform.localPosition = tmpPos * (1f - nowValue) + m_Origin * nowValue;
                        }),
                        "oncomplete", (System.Action)(() =>
                        {
                            m_Collider.enabled = true;
                        })
                    )
                );
            }
            else
            {
                transform.localPosition = m_Origin;
                m_Collider.enabled = true;
                SetAlphaColor(1f);
            }
        }

        /// <summary>
        /// The collider goes off before the fade, so the board can't be tapped while leaving. The
        /// animated path ends 40 units below the origin at alpha 0.
        /// </summary>
        public void Hide(bool isAnim)
        {
            iTween.Stop(gameObject);
            m_Collider.enabled = false;
            if (isAnim == true)
            {
                Vector3 tmpPos = m_Origin + Vector3.down * 40f;
                transform.localPosition = m_Origin;
                iTween.ValueTo(gameObject,
                    iTween.Hash(
                        "from", 1f,
                        "to", 0f,
                        "time", 0.25f,
                        "easetype", iTween.EaseType.easeOutQuad,
                        "onupdate", (System.Action<float>)((nowValue) =>
                        {
                            SetAlphaColor(nowValue);
                            transform.localPosition = tmpPos * (1f - nowValue) + m_Origin * nowValue;
                        })
                    )
                );
            }
            else
            {
                transform.localPosition = m_Origin;
                SetAlphaColor(0f);
            }
        }

        /// <summary>
        /// Forwards the touch to the view's mole handlers, which pair start and end and filter out
        /// drags.
        /// </summary>
        public void OnTouchItemStart()
        {
            m_View.OnTouchMoleButtonStart();
        }

        public void OnTouchItemEnd()
        {
            m_View.OnTouchMoleButtonEnd();
        }

        /// <summary>
        /// Called once the view accepts a tap. Plays the select sound and restarts the press clip.
        /// </summary>
        public void PlayTouchAnim()
        {
            App.PlaySound("SELECT");
            m_Animation.Stop();
            m_Animation.Play("SelectButton");
        }
    }
}
