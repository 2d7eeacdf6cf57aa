/*
 * Drives one shop board for a single farm item type (soil, fertilizer or water). Init finds the
 * child sprites, text and refresh button under the prefab, picks the board and tile art from the
 * type, and leaves the board hidden. ShopMainView then fills the board through SetIcon,
 * SetItemName, SetRefreshPrice and SetFreshness. It fades the board in and out with Show and Hide,
 * which also gate touches by switching the colliders. Touch callbacks only report the item type
 * back to the view, which decides whether the touch counts as a tap.
 */
namespace Tallafen.Farm
{
    using UnityEngine;

    public class MainItem : MonoBehaviour
    {
        private exSprite m_WoodBoard;
        private Collider m_Collider;
        private Animation m_Animation;

        private exSprite m_ItemBackTile;
        private exSprite m_ItemIcon;
        private exAtlas m_ItemIconAtlas;
        private exSpriteAnimation m_ItemIconAnimation;
        private Freshness m_Freshness;
        private Tallafen.Common.AutoResizeTextMesh m_ItemName;

        private RefreshButton m_RefreshButton;

        private ShopMainView m_View;
        private FarmItem.ItemType m_ItemType;
        /// <summary>
        /// Resting local position. Show and Hide animate relative to it and snap back to it.
        /// </summary>
        private Vector3 m_Origin;

        /// <summary>
        /// Largest side the item icon may have before SetIcon scales it down.
        /// </summary>
        private readonly float ICON_WIDTH = 120f;

        /// <summary>
        /// Must run before any other member, because every other method uses the references found
        /// here. A missing child name stops Init with an exception.
        /// </summary>
        public void Init(ShopMainView view, FarmItem.ItemType type, Vector3 origin)
        {
            m_View = view;
            m_ItemType = type;
            m_Origin = origin;
            transform.localPosition = m_Origin;

            Camera camera = m_View.ShopController.ShopView.Camera;

            m_WoodBoard = transform.FindChild("WoodBoard").GetComponent<exSprite>();
            m_WoodBoard.renderCamera = camera;
            m_Collider = m_WoodBoard.collider;
            m_Animation = m_WoodBoard.GetComponent<Animation>();
            m_ItemName = m_WoodBoard.transform.FindChild("ItemName").GetComponent<Tallafen.Common.AutoResizeTextMesh>();

            m_ItemBackTile = m_WoodBoard.transform.FindChild("ItemBackTile").GetComponent<exSprite>();
            m_ItemBackTile.renderCamera = camera;
            m_ItemIcon = m_ItemBackTile.transform.FindChild("ItemIcon").GetComponent<exSprite>();
            m_ItemIcon.renderCamera = camera;
            m_ItemIconAnimation = m_ItemIcon.GetComponent<exSpriteAnimation>();
            m_Freshness = m_WoodBoard.transform.FindChild("Freshness").GetComponent<Freshness>();
            m_Freshness.Init(camera);

            m_RefreshButton = transform.FindChild("RefreshButton").GetComponent<RefreshButton>();
            m_RefreshButton.Init(camera);

            // Types other than the three listed fall back to the soil art. The chosen word is
            // prefixed with "Main" for the board and "Icon" for the back tile, so WATER gives
            // "MainWater" and "IconWater".
            string imageName = "Soil";
            switch (m_ItemType)
            {
                case FarmItem.ItemType.SOIL:
                    imageName = "Soil";
                    break;
                case FarmItem.ItemType.FERTILIZER:
                    imageName = "Fertilizer";
                    break;
                case FarmItem.ItemType.WATER:
                    imageName = "Water";
                    break;
                default:
                    imageName = "Soil";
                    break;
            }

            m_WoodBoard.SetSprite(m_WoodBoard.atlas, m_WoodBoard.atlas.GetIndexByName("Main" + imageName));
            m_ItemBackTile.SetSprite(m_ItemBackTile.atlas, m_ItemBackTile.atlas.GetIndexByName("Icon" + imageName));

            // Starts faded out with colliders off, so nothing is visible or touchable until Show.
            Hide(isAnim: false);
        }

        /// <summary>
        /// Looks up the atlas by id through the farm controller. When the plain name is absent from
        /// it (index -1), the "_1" variant of the same name is used instead.
        /// </summary>
        public void SetIcon(int atlasId, string textureName)
        {
            m_ItemIconAtlas = m_View.ShopController.ShopView.FarmController.GetAtlas(Ast.FarmItemAtlas, atlasId);
            if (m_ItemIconAtlas.GetIndexByName(textureName) == -1)
            {
                textureName += "_1";
            }
            m_ItemIcon.SetSprite(m_ItemIconAtlas, m_ItemIconAtlas.GetIndexByName(textureName));

            // The icon is fitted by its larger side. A 240 by 180 sprite gets scale 120 / 240 =
            // 0.5, while anything 120 or smaller keeps scale 1, so icons are shrunk but never
            // enlarged.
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
        /// Plays a clip on the icon. If the clip is not already on the icon, it is loaded from the
        /// farm item animation assets and added first. If it can't be loaded, nothing plays.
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

        public void SetItemName(string name)
        {
            m_ItemName.SetText(name);
        }

        /// <summary>
        /// Hearts below the maximum allow a refresh. RefreshButton.SetEnable can still turn it off
        /// when the player lacks mana for the stored price, so the price has to be set first.
        /// </summary>
        public void SetFreshness(int count)
        {
            m_Freshness.SetHeartCount(count);

            if (count < Freshness.MAX_HEART_COUNT)
            {
                m_RefreshButton.SetEnable(true);
            }
            else
            {
                m_RefreshButton.SetEnable(false);
            }
        }

        public void SetRefreshPrice(int price)
        {
            m_RefreshButton.SetManaCount(price);
        }

        /// <summary>
        /// Keeps each part's RGB and changes only alpha, so tints set elsewhere survive the fades.
        /// </summary>
        public void SetAlphaColor(float alpha)
        {
            m_WoodBoard.color = new Color(m_WoodBoard.color.r, m_WoodBoard.color.g, m_WoodBoard.color.b, alpha);
            m_ItemBackTile.color = new Color(m_ItemBackTile.color.r, m_ItemBackTile.color.g, m_ItemBackTile.color.b, alpha);
            m_ItemIcon.color = new Color(m_ItemIcon.color.r, m_ItemIcon.color.g, m_ItemIcon.color.b, alpha);
            m_ItemName.SetAlphaColor(alpha);
            m_RefreshButton.SetAlphaColor(alpha);
            m_Freshness.SetAlphaColor(alpha);
        }

        /// <summary>
        /// Stopping the running tween first lets a Show interrupt a half-played Hide without the
        /// two fighting over alpha and position.
        /// </summary>
        public void Show(bool isAnim)
        {
            iTween.Stop(gameObject);
            if (isAnim == true)
            {
                // The board starts 40 units below the origin and rises while fading in. At value
                // 0.5 a board whose origin is y -150 sits at y -170 with alpha 0.5.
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
                            // Colliders come on only when the fade-in finishes, so the board can't
                            // be tapped mid-animation.
                            m_Collider.enabled = true;
                            m_RefreshButton.SetColiderEnable(true);
                        })
                    )
                );
            }
            else
            {
                transform.localPosition = m_Origin;
                m_Collider.enabled = true;
                m_RefreshButton.SetColiderEnable(true);
                SetAlphaColor(1f);
            }
        }

        /// <summary>
        /// Colliders go off at once, before any fade, so a leaving board can't be tapped.
        /// </summary>
        public void Hide(bool isAnim)
        {
            iTween.Stop(gameObject);
            m_Collider.enabled = false;
            m_RefreshButton.SetColiderEnable(false);
            if (isAnim == true)
            {
                // Runs the Show path in reverse. The value goes from 1 to 0, so the board sinks
                // from the origin to 40 units below it and stays there at alpha 0.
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
        /// Start and end only forward the type. ShopMainView pairs them and decides whether the
        /// gesture was a tap.
        /// </summary>
        public void OnTouchItemStart()
        {
            m_View.OnTouchItemStart(m_ItemType);
        }

        public void OnTouchItemEnd()
        {
            m_View.OnTouchItemEnd(m_ItemType);
        }

        /// <summary>
        /// Called by the view after it accepts a tap. Plays the select sound and restarts the
        /// board's press clip from the beginning.
        /// </summary>
        public void PlayTouchAnim()
        {
            App.PlaySound("SELECT");
            m_Animation.Stop();
            m_Animation.Play("SelectButton");
        }

        /// <summary>
        /// Ignored while the button is greyed. Otherwise the press clip plays and the view is told
        /// 0.2 seconds later, so the clip is seen before the refresh runs.
        /// </summary>
        public void OnTouchRefreshButton()
        {
            if (m_RefreshButton.IsEnable == false)
            {
                return;
            }

            m_RefreshButton.animation.Stop();
            m_RefreshButton.animation.Play("SelectButton");
            Util.SetTimeout(() =>
            {
                m_View.OnTouchRefreshButton(m_ItemType);
            }, 0.2f);
        }
    }
}
