/*
 * Shows one challenge item inside a small framed panel that rests 40 units below its parent, and
 * fades and slides the frame, its label and that item as one unit. Init must run first: it caches
 * the frame and label sprites, creates a private ArugiraChallengeItem from the prefab as a child
 * and leaves everything hidden. SetItem then fills that child from an existing item. Show and Hide
 * animate the whole panel, and the child's collider is on only while the panel is shown.
 */
using System;
using UnityEngine;

namespace Tallafen.Farm {
    public class AlmostAchievedItem : MonoBehaviour {
        [SerializeField] private GameObject m_ItemPrefab;

        private ArugiraChallengeItem m_Item;
        private ArugiraChallengeView m_View;

        private exSpriteBorder m_Frame;
        private exSprite m_Label;

        private Vector3 m_Origin;

        public void Init(ArugiraChallengeView view) {
            m_View = view;

            // Both the resting position and every Show/Hide tween return to this origin, so
            // changing it moves the panel in all cases.
            m_Origin = new Vector3(0f, -40f, 0f);
            transform.localPosition = m_Origin;

            var camera = m_View.ShopController.ShopView.Camera;

            m_Frame = GetComponent<exSpriteBorder>();
            m_Frame.renderCamera = camera;

            m_Label = transform.FindChild("Label").GetComponent<exSprite>();
            m_Label.renderCamera = camera;

            // The child sets up its own components in its Init and is then pinned inside the
            // panel. From here on the panel, not the child, drives its alpha.
            var go = Instantiate (m_ItemPrefab) as GameObject;
            go.transform.parent = transform;
            m_Item = go.GetComponent<ArugiraChallengeItem>();
            m_Item.Init(m_View);
            m_Item.SetOrigin(new Vector3(0, -26f, -1f));

            // Starting hidden means alpha 0 and a disabled child collider until Show is called.
            Hide(false);
        }

        public void SetItem(ArugiraChallengeItem item) {
            // 実態を作ると二度手間なのでコピーで対応
            // 達成済みのアイテムはないので達成状態による変更部分は含まない
            // ->常に未達成のアイテムが渡される
            m_Item.DataCopy(item);
        }

        public void Show(bool isAnim) {
            // Stopping any running tween first keeps an earlier fade's onupdate from overwriting
            // the position and alpha set below.
            iTween.Stop(gameObject);

            if(isAnim) {
                var tmpPos = m_Origin + Vector3.down * 40f;
                transform.localPosition = tmpPos;

                // nowValue goes from 0 to 1 over 0.3 s, so the panel rises from 40 units below the
                // origin to the origin while it fades in. At 0.5 it is 20 units below at half
                // alpha.
                iTween.ValueTo(gameObject, iTween.Hash(
                    "from", 0f,
                    "to", 1f,
                    "time", 0.3f,
                    "easetype", iTween.EaseType.easeOutQuad,
                    "onupdate", new Action<float>(nowValue =>
                        {
                            SetAlphaColor(nowValue);
                            transform.localPosition = tmpPos * (1f - nowValue) + m_Origin * nowValue;
                        }),
                    "oncomplete", new Action(() =>
                        {
                            m_Item.SetColliderEnable(true);
                        })
                ));
            }else{
                transform.localPosition = m_Origin;
                SetAlphaColor(1f);
                m_Item.SetColliderEnable(true);
            }
        }

        public void Hide(bool isAnim) {
            iTween.Stop(gameObject);

            // The collider is cut before any fade starts, so the item cannot be tapped while it
            // disappears.
            m_Item.SetColliderEnable(false);

            if(isAnim) {
                var tmpPos = m_Origin + Vector3.down * 40f;
                transform.localPosition = m_Origin;

                iTween.ValueTo(gameObject, iTween.Hash(
                    "from", 1f,
                    "to", 0f,
                    "time", 0.25f,
                    "easetype", iTween.EaseType.easeOutQuad,
                    "onupdate", new Action<float>(nowValue =>
                        {
                            SetAlphaColor(nowValue);
                            transform.localPosition = tmpPos * (1f - nowValue) + m_Origin * nowValue;
                        })
                ));
            }else{
                transform.localPosition = m_Origin;
                SetAlphaColor(0f);
            }
        }

        private void SetAlphaColor(float alpha) {
            m_Frame.color = new Color(m_Frame.color.r, m_Frame.color.g, m_Frame.color.b, alpha);
            m_Label.color = new Color(m_Label.color.r, m_Label.color.g, m_Label.color.b, alpha);
            m_Item.SetAlphaColor(alpha);
        }
    }
}
