/*
 * Holds the enlarged body sprite and its Animation, playing named clips for FooterLargeChara and
 * passing the clips' events back to it. The sprite starts transparent, and it is made transparent
 * again after each load and by Hide.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Farm
{
    public class LargeCharaImg : MonoBehaviour
    {
        private SpriteRenderer m_Sprite;
        private Animation m_Animation;
        private FooterLargeChara m_FooterLargeChara;

        public void Init(FooterLargeChara footerLargeChara)
        {
            m_FooterLargeChara = footerLargeChara;
            m_Sprite = this.GetComponent<SpriteRenderer>();
            m_Sprite.color = Color.clear;

            m_Animation = this.GetComponent<Animation>();
        }

        public void SetSprite(int imgId)
        {
            CharaManager.I.LoadCharaBodySprite(m_Sprite.gameObject, imgId, (System.Action<Sprite>)((Sprite img) =>
            {
                m_Sprite.color = Color.clear;

                // テクスチャの中の表示される有効部分は下揃えで寄せてしまう
                // そのままだとキャラが上に寄って地面からういてしまう
                // よって、テクスチャで表示される差分だけPivotが寄っているので、戻して表示され具合が変わらないようにしつつキャラの足を地面につける
                float diffY = img.rect.height - img.textureRect.height;
                // Example: a rect 1024 high with a texture rect 900 high gives a diffY of 124,
                // which raises the parent by 62.
                float adjustDiffY = 0.5f * diffY;
                transform.parent.localPosition = Vector3.up * adjustDiffY;
            }));
        }

        public void PlayAnim(string name)
        {
            // Stopping first makes the clip start over from its beginning, even if it was already
            // playing.
            m_Animation.Stop();
            m_Animation.Play(name);
        }

        public void Hide()
        {
            m_Animation.Stop();
            // Used for the unanimated hide: the image disappears at once.
            m_Sprite.color = Color.clear;
        }

        public Sprite GetSprite()
        {
            return m_Sprite.sprite;
        }

        // アニメーションから呼ばれる
        public void OnAppear()
        {
            m_FooterLargeChara.OnShowBalloon();
        }

        // アニメーションから呼ばれる
        public void OnCompleteGetExpAnim()
        {
            m_FooterLargeChara.OnCompleteGetExpAnim();
        }

    }
}
