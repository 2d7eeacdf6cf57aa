/*
 * Shows a unit's golem max-HP percentage bonus as a digit badge. Init picks one of three layouts
 * by the number of digits, fills that layout's digit sprites, hides the badge with alpha 0, then
 * after the given delay makes it opaque and punch-scales it. Start matches the overlay camera's
 * orthographic size to the UI camera's and offsets this object by the overlay view's position.
 * Non-positive bonuses leave the object untouched.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Tallafen.Battle
{
    /// <summary>
    /// 決戦個別バフアニメ
    /// </summary>
    public class ReadyCharraGolemHosei : MonoBehaviour
    {
        // Spriteを持った子オブジェクト
        [SerializeField]
        private GameObject m_Over100;
        [SerializeField]
        private GameObject m_Under100;
        [SerializeField]
        private GameObject m_Under10;
        [SerializeField]
        private SpriteRenderer m_Frame;

        // Context
        [SerializeField]
        public List<Sprite> m_NumSprites;
        /// <summary>
        /// These renderers are re-fetched from the chosen layout on each Init, and SetAlpha uses
        /// whichever were found last.
        /// </summary>
        private SpriteRenderer m_Num1;
        private SpriteRenderer m_Num10;
        private SpriteRenderer m_Num100;
        private SpriteRenderer m_Percent;

        private GameObject m_ReadyUIOverlay;

        private void Start()
        {
            // Looks up cameras by scene name, so objects named CameraUI and CameraUIOverlay must
            // exist when Start runs.
            var cameraUI = GameObject.Find("CameraUI").GetComponent<Camera>();
            var cameraUIOverlay = GameObject.Find("CameraUIOverlay").GetComponent<Camera>();
            cameraUIOverlay.orthographicSize = cameraUI.orthographicSize;

            //親の表示位置に合わせる
            var m_ReadyUIOverlay = GameObject.Find("ReadyUIOverlayView");
            // The overlay view's world position is added once, at Start, on top of the current
            // position.
            transform.position += m_ReadyUIOverlay.transform.position;
        }

        public void Init(Unit unit, float effectedTimer)
        {
            // The ratio is truncated, so 12.7 becomes 12 and anything below 1 counts as no bonus.
            var hoseivalue = (int)unit.maxHpRatioByGolem;
            var isBuffed = hoseivalue > 0 ? true : false;
            if (isBuffed)
            {
                GameObject targetObj = null;
                // A bonus of 150 uses m_Over100, 25 uses m_Under100, and 5 uses m_Under10.
                if (hoseivalue >= 100)
                {
                    targetObj = m_Over100;
                }
                else if (hoseivalue >= 10)
                {
                    targetObj = m_Under100;
                }
                else if (hoseivalue > 0)
                {
                    targetObj = m_Under10;
                }
                else
                {
                    return;
                }

                // 数字を設定
                SetEffectValue(targetObj, hoseivalue);
                SetAlpha(0);
                // Exactly one layout stays active, so a badge from an earlier Init with a
                // different digit count is hidden.
                m_Over100.SetActive(targetObj == m_Over100);
                m_Under100.SetActive(targetObj == m_Under100);
                m_Under10.SetActive(targetObj == m_Under10);

                // SpriteRendererを付けている親オブジェクトを起動
                gameObject.SetActive(true);

                // 他キャラ表示後にバフ値を表示する
                Util.SetTimeout(() =>
                {
                    SetAlpha(1);
                }, effectedTimer);

                // 配置は親の親が管理しているので、位置はこのオブジェクトの末端にあるSpriteRendererが調整してくれてる
                iTween.Stop(gameObject); //前の演出を無理やり終了
                transform.localScale = Vector3.one;
                iTween.PunchScale(gameObject, iTween.Hash(
                    "amount", new Vector3(2.0f, 2.0f, 0f),
                    "time", 0.1f,
                    "delay", effectedTimer,
                    "easetype", iTween.EaseType.linear,
                    "oncomplete", new System.Action(() =>
                    {
                        transform.localScale = Vector3.one;
                    })
                ));

            }
        }

        /// <summary>
        /// 桁毎に数字sprite切り替え
        /// </summary>
        /// <param name="targetObj"></param>
        /// <param name="intEffectValue"></param>
        private void SetEffectValue(GameObject targetObj, int intEffectValue)
        {
            // Spriteを持っているオブジェクトから取得
            m_Num1 = GetSpriteRenderer(targetObj.transform.FindChild("Num1"));
            m_Num10 = GetSpriteRenderer(targetObj.transform.FindChild("Num10"));
            m_Num100 = GetSpriteRenderer(targetObj.transform.FindChild("Num100"));
            m_Percent = GetSpriteRenderer(targetObj.transform.FindChild("Percent"));


            // 數字部分ロジック
            var num1DigValue = intEffectValue % 10;
            var num10DigValue = Mathf.FloorToInt(intEffectValue % 100 / 10);
            var num100DigValue = Mathf.FloorToInt(intEffectValue % 1000 / 100);

            // 数字の適用
            if (m_Num1 != null)
            {
                m_Num1.sprite = m_NumSprites[num1DigValue];
            }
            if (intEffectValue >= 10 && m_Num10 != null)
            {
                m_Num10.sprite = m_NumSprites[num10DigValue];
            }
            if (intEffectValue >= 100 && m_Num100 != null)
            {
                m_Num100.sprite = m_NumSprites[num100DigValue];
            }
        }

        private SpriteRenderer GetSpriteRenderer(Transform tran)
        {
            if (tran == null)
            {
                return null;
            }
            return tran.GetComponent<SpriteRenderer>();
        }

        /// <summary>
        /// 透明度セット
        /// </summary>
        /// <param name="alpha"></param>
        private void SetAlpha(float alpha)
        {
            // alphaを変更した色を適用して反映させる。
            var targetColor = new Color(1f, 1f, 1f, alpha);
            if (m_Num1 != null)
            {
                m_Num1.color = targetColor;
            }
            if (m_Num10 != null)
            {
                m_Num10.color = targetColor;
            }
            if (m_Num100 != null)
            {
                m_Num100.color = targetColor;
            }
            if (m_Num1 != null)
            {
                m_Num1.color = targetColor;
            }
            if (m_Percent != null)
            {
                m_Percent.color = targetColor;
            }

            // m_Frame is not null-checked, so it must be assigned in the inspector.
            m_Frame.color = targetColor;
        }
    }
}
