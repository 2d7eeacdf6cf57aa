/*
 * Draws one unit's thumbnail on the battle ready screen and drives that unit's 3D model and status
 * displays. Init builds the shared thumbnail from a prefab, hides the drag copy and mask, sets
 * level digits and the friend icon, then places the model and starts the status animations. State
 * changes only set a flag, and the next Update applies them: Idle resets positions, while Tapped
 * shows the copy image and mask. While idle, trigger callbacks report this thumb to the ReadyList
 * and track a squared distance to the touching collider. Only units whose startNum is at most the
 * list's RegularCount get a model and status shown.
 */
using UnityEngine;
using System.Collections.Generic;
using Tallafen.Common;

namespace Tallafen.Battle
{
    /// <summary>
    /// バトル待機シーンの編成キャラクサムネイルクラス
    /// </summary>
    public class ReadyCharaThumb : MonoBehaviour
    {
        /// <summary>
        /// Idle is the resting state, and Tapped is the state while the thumb is held.
        /// </summary>
        public enum State
        {
            Idle,               // 非操作状態
            Tapped,             // タップ中
        }

        #region public メンバ

        // CharaThumbCommon
        [SerializeField]
        private CharaThumbCommon m_charaThumbCommonPrefab;
        /// <summary>
        /// A new instance is created from the prefab on every Init call and parented under this
        /// thumbnail.
        /// </summary>
        private CharaThumbCommon m_charaThumbCommon;

        // ユニットコピー画像
        [SerializeField]
        private GameObject m_unitCopyImage;
        public GameObject unitCopyImage { get { return m_unitCopyImage; } }

        // ユニットマスク
        [SerializeField]
        private GameObject m_unitMask;

        [SerializeField]
        private GameObject m_IconFriend;

        // 各桁のレベル数字画像
        [SerializeField]
        private SpriteRenderer m_lvNum100;
        [SerializeField]
        private SpriteRenderer m_lvNum10;
        [SerializeField]
        private SpriteRenderer m_lvNum1;

        // スプライト画像
        [SerializeField]
        public List<Sprite> m_lvNumSprites;

        // 3Dモデル基準ポイント
        [SerializeField]
        private Transform m_ModelPoint;

        // ReadyCharaStatus
        [SerializeField]
        public ReadyCharaStatus m_readyCharaStatus;

        // ReadyCharraGolemHosei
        [SerializeField]
        public ReadyCharraGolemHosei m_readyCharraGolemHosei;

        #endregion

        #region private メンバ

        /// <summary>
        /// Supplies RegularCount for the model and status decisions and receives trigger enter and
        /// exit notifications.
        /// </summary>
        private ReadyList readyList;

        /// <summary>
        /// 更新されたかどうか
        /// </summary>
        private bool m_IsUpdated = false;
        /// <summary>
        /// 更新されたかどうか
        /// </summary>
        public bool IsUpdated { get { return m_IsUpdated; } }

        /// <summary>
        /// 現在の状態
        /// </summary>
        private State m_CurrentState;
        /// <summary>
        /// 現在の状態
        /// </summary>
        public State CurrentState { get { return m_CurrentState; } }

        /// <summary>
        /// Unit
        /// </summary>
        public Unit unit;
        /// <summary>
        /// 幅（クリック判定用）
        /// </summary>
        public float width { get; private set; }
        /// <summary>
        /// 幅（サムネ画像から算出）
        /// </summary>
        public float imageWidth { get; private set; }
        /// <summary>
        /// この座標からの距離（トリガ内のロジックで使うので勝手に変更しちゃいけない）
        /// </summary>
        public float distance { get; private set; }

        /// <summary>
        /// With the defaults, the golem bonus appears at 0.85 s because it gets 0.15 s less delay,
        /// and the stat count runs from 1.0 s to 1.5 s.
        /// </summary>
        public float GolemEffectStartTimer = 1.0f;
        public float GolemEffectAnimationTime = 0.5f;

        #endregion

        #region public メソッド

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="unit">ユニット</param>
        /// <param name="readyList"></param>
        public void Init(Unit unit, ReadyList readyList)
        {
            this.unit = unit;
            this.readyList = readyList;

            // The z of -1 keeps x and y at the slot origin; InitializeIdle later resets only x and
            // y.
            transform.localPosition = new Vector3(0, 0, -1.0f);

            // ユニットコピー画像の初期化
            BattlePackTextureManager.I.SetSprite("t:" + unit.charaImageId, unitCopyImage);
            // The copy image is a half-transparent duplicate placed well in front at z -11 and
            // stays hidden until the Tapped state.
            unitCopyImage.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0.5f);
            unitCopyImage.transform.localPosition = new Vector3(0, 0, -11.0f);
            unitCopyImage.SetActive(false);

            m_unitMask.SetActive(false);

            // CharaThumbCommon
            m_charaThumbCommon = (CharaThumbCommon)Instantiate(m_charaThumbCommonPrefab);
            m_charaThumbCommon.transform.parent = gameObject.transform;
            m_charaThumbCommon.transform.localScale = Vector3.one;
            m_charaThumbCommon.transform.localPosition = Vector3.zero;
            m_charaThumbCommon.ShowReadyChara(unit);
            m_charaThumbCommon.ShowLevel();
            imageWidth = m_charaThumbCommon.imageWidth;

            // The click width is just the image width taken from the shared thumbnail.
            width = imageWidth;

            // The friend icon shows only when isFriend is exactly 1.
            m_IconFriend.SetActive(unit.isFriend == 1);

            //各桁のレベル数字画像を挿げ替え（100、10、1それぞれ）
            SetLevel(unit.charaLevel);

            // This only queues Idle; InitializeIdle runs on the next Update and places the model
            // again without the appear animation.
            ChangeState(State.Idle);

            // Places the model immediately and plays the appear animation, unlike the later
            // non-animated call from InitializeIdle.
            Update3DPosition(true);

            UpdateStatus(unit);

            return;
        }

        /// <summary>
        /// 毎フレーム更新処理
        /// </summary>
        private void Update()
        {
            // 更新
            if (m_IsUpdated)
            {
                // Each state's visuals run once per ChangeState, because the flag is cleared after
                // the switch.
                switch (m_CurrentState)
                {
                    case State.Idle:
                        InitializeIdle();
                        break;
                    case State.Tapped:
                        m_unitCopyImage.SetActive(true);
                        m_unitMask.SetActive(true);
                        break;
                    default:
                        break;
                }

                m_IsUpdated = false;
            }
        }

        /// <summary>
        /// Idle　状態初期化
        /// </summary>
        public void InitializeIdle()
        {

            m_unitMask.SetActive(false);
            m_unitCopyImage.SetActive(false);

            // Only x and y are zeroed, so the z values set in Init stay in place.
            TransformWrapper.SetLocalPositionX(transform, 0f);
            TransformWrapper.SetLocalPositionY(transform, 0f);
            TransformWrapper.SetLocalPositionX(m_unitCopyImage.transform, 0f);
            TransformWrapper.SetLocalPositionY(m_unitCopyImage.transform, 0f);
            Update3DPosition();
        }

        /// <summary>
        /// 3Dモデルのポジション更新
        /// </summary>
        public void Update3DPosition(bool isAnim = false)
        {
            // For example, with RegularCount 3 a unit with startNum 3 is displayed and one with
            // startNum 4 is hidden.
            if (unit.startNum <= readyList.RegularCount)
            {
                unit.StartDisplay(GetModelWorldPoint());
                unit.direction = -Vector2.up;
                if (isAnim)
                {
                    unit.AppearForSortie();
                }
            }
            else
            {
                unit.DisappearForSortie();
                unit.EndDisplay();
            }
        }

        /// <summary>
        /// 3Dモデルのポジション終了
        /// </summary>
        public void EndDisplay()
        {
            unit.EndDisplay();
        }

        /// <summary>
        /// 3Dモデル基準点のワールド座標を取得
        /// </summary>
        /// <returns></returns>
        private Vector3 GetModelWorldPoint()
        {
            var screenPos = UIReady.UiCamera.WorldToScreenPoint(m_ModelPoint.position);
            var cameraOfUnit = UIReady.ReadyChara3DCamera;
            // The screen-point z is a distance from the camera, so the camera's local z of -10
            // would put the model 10 units in front of it.
            var screenPos3D = new Vector3(screenPos.x, screenPos.y, -cameraOfUnit.transform.localPosition.z);
            return cameraOfUnit.ScreenToWorldPoint(screenPos3D);
        }

        /// <summary>
        /// ステータスの表示を更新
        /// </summary>
        /// <param name="updateUnit">バフ予定のユニット</param>
        public void UpdateStatus(Unit updateUnit)
        {
            // Uses the same regular-slot rule as Update3DPosition, so the status and bonus show
            // only for units that also get a model.
            if (updateUnit.startNum <= readyList.RegularCount)
            {
                m_readyCharaStatus.Init(updateUnit, GolemEffectStartTimer, GolemEffectAnimationTime);
                // The bonus badge gets a delay 0.15 s shorter, so it pops just before the stat
                // numbers start counting.
                m_readyCharraGolemHosei.Init(updateUnit, GolemEffectStartTimer - 0.15f);
            }
            else
            {
                m_readyCharaStatus.gameObject.SetActive(false);
                m_readyCharraGolemHosei.gameObject.SetActive(false);
            }
        }

        #endregion

        #region private メソッド

        /// <summary>
        /// レベルスプライトの挿げ替え
        /// </summary>
        /// <param name="intLevel"></param>
        private void SetLevel(int intLevel)
        {
            // Digits fill the renderers from the left. Level 7 puts 7 on m_lvNum100 and hides the
            // other two, level 45 gives 4 and 5 and hides m_lvNum1, and level 120 gives 1, 2 and
            // 0. m_lvNumSprites is indexed by digit, so it needs the sprites for 0–9 in order.
            string strLevel = intLevel.ToString();

            if (strLevel.Length >= 1)
            {
                m_lvNum100.sprite = m_lvNumSprites[int.Parse(strLevel.Substring(0, 1))];
            }

            if (strLevel.Length >= 2)
            {
                //2桁以上（10以上）の場合
                m_lvNum10.sprite = m_lvNumSprites[int.Parse(strLevel.Substring(1, 1))];
            }
            else
            {
                m_lvNum10.gameObject.SetActive(false);
            }

            if (strLevel.Length >= 3)
            {
                //3桁（100以上）の場合
                m_lvNum1.sprite = m_lvNumSprites[int.Parse(strLevel.Substring(2, 1))];
            }
            else
            {
                m_lvNum1.gameObject.SetActive(false);//非表示にする
            }
        }


        /// <summary>
        /// 状態の変更
        /// </summary>
        /// <param name="state"></param>
        public void ChangeState(State state)
        {
            // The flag is set on every call, even when the state does not change, so Update
            // reapplies that state's visuals.
            m_IsUpdated = true;
            m_CurrentState = state;
        }

        /// <summary>
        /// トリガ開始
        /// </summary>
        /// <param name="other"></param>
        private void OnTriggerEnter(Collider other)
        {
            if (m_CurrentState == State.Idle)
            {
                // Only an idle thumb registers as the current trigger; a tapped thumb ignores
                // contacts.
                readyList.SetCurrentReadyTrigger(this);

                var currentThumb = other.gameObject.transform.parent.GetComponent<ReadyCharaThumb>();
            }
        }
        /// <summary>
        /// トリガ継続
        /// </summary>
        /// <param name="other"></param>
        private void OnTriggerStay(Collider other)
        {
            if (m_CurrentState == State.Idle)
            {
                var vec = transform.position - other.transform.position;
                // Stores the squared length, so any comparison against it must use squared values.
                distance = vec.sqrMagnitude;
            }
        }
        /// <summary>
        /// トリガ終了
        /// </summary>
        /// <param name="other"></param>
        private void OnTriggerExit(Collider other)
        {
            if (m_CurrentState == State.Idle)
            {
                readyList.RemoveCurrentReadyTrigger(this);
            }

            // The distance is reset on every exit, whatever the state, while unregistering happens
            // only when idle.
            distance = 0.0f;
        }

        #endregion
    }
}
