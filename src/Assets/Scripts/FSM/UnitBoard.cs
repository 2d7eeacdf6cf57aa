/*
 * Controls one unit board on the selection screen. It wires up the child widgets for type, mana
 * cost, golem cost and level, places a 3D model of the unit under a model root, and fades and
 * slides the whole board in and out. Init must run first, because every other method uses the
 * fields it fills. The owner sets the costs and the level and then calls Show. Touches are
 * forwarded to the view together with the board's unit type. The model's position, rotation and
 * scale come from per-type tables that cover six unit types.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Tallafen.Farm {
    /// <summary>
    /// ユニットボード制御
    /// </summary>
    public class UnitBoard : MonoBehaviour {
        // MVCのView
        private SelectUnitView m_View = null;
        // 3Dマネージャ
        private Lab3DManager m_3DManager = null;
        // ユニットタイプ
        private LabView.UnitType m_UnitType;
        // 3Dで配置したモデルの情報
        private Lab3DManager.ModelInfo m_ModelInfo = null;
        // 3Dモデルを配置しているRootのTransform
        private Transform m_ModelRootTrans;
        // ユニットタイプ別の初期表示座標
        private Dictionary<LabView.UnitType, Vector3> m_PositionDict = new Dictionary<LabView.UnitType,Vector3>
        {
            { LabView.UnitType.Stick,   new Vector3( 0.0f, -0.15f, 0.0f) },
            { LabView.UnitType.Fencer,  new Vector3( 0.0f,  0.00f, 0.0f) },
            { LabView.UnitType.Magician,new Vector3( 0.0f, -0.16f, 0.0f)  },
            { LabView.UnitType.Angel,   new Vector3( 0.0f, -0.45f, 0.0f)  },
            { LabView.UnitType.Devil,   new Vector3( 0.0f, -0.08f, 0.0f)  },
            { LabView.UnitType.Dragon,  new Vector3(-0.2f, -0.10f, 0.0f)  },
        };
        // ユニットタイプ別の初期表示角度
        private Dictionary<LabView.UnitType, Quaternion> m_RotationDict = new Dictionary<LabView.UnitType,Quaternion>
        {
            { LabView.UnitType.Stick,   Quaternion.Euler(new Vector3(30.0f, 180.0f,  0.0f)) },
            { LabView.UnitType.Fencer,  Quaternion.Euler(new Vector3( 0.0f, 180.0f,  0.0f)) },
            { LabView.UnitType.Magician,Quaternion.Euler(new Vector3( 0.0f, 180.0f,  0.0f)) },
            { LabView.UnitType.Angel,   Quaternion.Euler(new Vector3( 0.0f, 180.0f,  0.0f)) },
            { LabView.UnitType.Devil,   Quaternion.Euler(new Vector3( 0.0f, 180.0f,  0.0f)) },
            { LabView.UnitType.Dragon,  Quaternion.Euler(new Vector3( 0.0f, 220.0f,  0.0f)) },
        };
        // ユニットタイプ別の初期表示スケール
        private Dictionary<LabView.UnitType, float> m_ScaleDict = new Dictionary<LabView.UnitType, float>
        {
            { LabView.UnitType.Stick,   1.2f },
            { LabView.UnitType.Fencer,  1.0f },
            { LabView.UnitType.Magician,1.0f },
            { LabView.UnitType.Angel,   1.0f },
            { LabView.UnitType.Devil,   1.0f },
            { LabView.UnitType.Dragon,  1.0f },
        };
        // ユニットタイプ管理
        private UnitBoardType m_UnitBoardType = null;
        // マナコスト管理
        private UnitBoardManaCost m_ManaCost = null;
        // ゴーレムコスト管理
        private UnitBoardGolemCost m_GolemCost = null;
        // レベル管理
        private UnitBoardLevel m_Level = null;
        // 外見を動かすのゲームオブジェクトに付いているコンポーネント
        private Animation m_Animation = null;
        // ボード
        private exSprite m_Board = null;
        // ライン
        private exSpriteBorder m_Line = null;
        // 影
        private exSprite m_Shadow = null;
        // 原点
        private Vector3 m_Origin;

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="type">ユニットタイプ</param>
        /// <param name="origin">原点座標</param>
        /// <param name="view">MVCのView</param>
        /// <param name="manager">3Dモデル管理マネージャ</param>
        /// <param name="camera">仮想カメラ</param>
        public void Init(LabView.UnitType type, Vector3 origin, SelectUnitView view, Lab3DManager manager, Camera camera) {
            // The type and the origin are stored first because Show and Hide both move the board
            // relative to m_Origin.
            m_UnitType = type;
            m_Origin   = origin;
            transform.localPosition = m_Origin;

            m_View = view;
            m_3DManager = manager;
            
            // The child names ModelRoot, UnitType, ManaCost, GolemCost, Level, Line and Shadow
            // must exist in the board's hierarchy, since each lookup result is used directly.
            m_ModelRootTrans = transform.FindChild("ModelRoot");
            
            m_UnitBoardType = transform.FindChild("UnitType").GetComponent<UnitBoardType>();
            m_UnitBoardType.Init(type, camera);
            m_ManaCost  = transform.FindChild("ManaCost").GetComponent<UnitBoardManaCost>();
            m_ManaCost.Init(camera);
            m_GolemCost = transform.FindChild("GolemCost").GetComponent<UnitBoardGolemCost>();
            m_GolemCost.Init(type, camera);
            m_Level = transform.FindChild("Level").GetComponent<UnitBoardLevel>();
            m_Level.Init(camera);

            // The board's own sprite, its line and its shadow also get the camera, and
            // SetAlphaColor fades them together.
            m_Board = GetComponent<exSprite>();
            m_Board.renderCamera = camera;
            m_Line = transform.FindChild("Line").GetComponent<exSpriteBorder>();
            m_Line.renderCamera = camera;
            m_Shadow = transform.FindChild("Shadow").GetComponent<exSprite>();
            m_Shadow.renderCamera = camera;
            
            m_Animation = GetComponent<Animation>();
            
            // Init ends in the hidden state: the board sits at its origin with alpha 0, the model
            // root is inactive and the icon effect is off. This call must come after every widget
            // is initialised, because SetAlphaColor touches all of them.
            Hide(false, null);
        }

        /// <summary>
        /// 必要マナ数のセット
        /// </summary>
        /// <param name="cost">必要マナ数</param>
        /// <param name="current">現在持ってるマナ数</param>
        public void SetManaCost(int cost, int current) {
            m_ManaCost.SetCost(cost, current);
        }

        /// <summary>
        /// 必要ゴーレム討伐数のセット
        /// </summary>
        /// <param name="cost">必要ゴーレム討伐数</param>
        /// <param name="current">現在の討伐数</param>
        public void SetGolemCost(int cost, int current) {
            m_GolemCost.SetCost(cost, current);
        }

        /// <summary>
        /// レベルの最大コストのセット
        /// </summary>
        public void SetLevelMaxCost() {
            // Showing "-" in both cost fields also sets both IsEnough flags to false, so Show will
            // not switch the icon effect on for this board.
            m_ManaCost.SetMax();
            m_GolemCost.SetMax();
        }

        /// <summary>
        /// レベルのセット
        /// </summary>
        /// <param name="data">ユニットデータ</param>
        public void SetLevel(UnitData data) {
            // The level label is always refreshed. The 3D model is rebuilt only when the level
            // differs from the current model's level; an equal level returns early and keeps the
            // existing model.
            m_Level.SetLevel(data);

            if(m_ModelInfo != null) {
                if(m_ModelInfo.Level == data.Level) {
                    return;
                }
                // The old model object is destroyed before a new one replaces it, so only one
                // model sits under the model root at a time.
                Destroy(m_ModelInfo.Obj);
                m_ModelInfo = null;
            }
            
            if(m_UnitType == LabView.UnitType.Stick) {
                m_ModelInfo = m_3DManager.CreateModelStick(data.Level);
            } else {
                // The cast converts by numeric value, so the golem values of LabView.UnitType must
                // line up with those of Unit.Type.
                m_ModelInfo = m_3DManager.CreateModelGolem((Unit.Type)m_UnitType, data.Level);
            }
            m_ModelInfo.Obj.transform.parent = m_ModelRootTrans;
            // The per-type tables are indexed directly, so a unit type missing from them would
            // throw. The dragon model sits at (-0.2, -0.1, 0) turned 220 degrees, and the stick
            // model is tilted 30 degrees and scaled by 1.2.
            m_ModelInfo.Obj.transform.localPosition = m_PositionDict[m_UnitType];
            m_ModelInfo.Obj.transform.localRotation = m_RotationDict[m_UnitType];
            m_ModelInfo.Obj.transform.localScale = Vector3.one * m_ScaleDict[m_UnitType];
            // Setting the Animator speed to 0 keeps the model frozen on the board.
            m_ModelInfo.Animator.speed = 0;
        }

        /// <summary>
        /// 表示
        /// </summary>
        /// <param name="isAnim">アニメーションするか</param>
        public void Show(bool isAnim) {
            // Any running tween is stopped first, so a Show does not race an unfinished Hide on
            // the same object.
            iTween.Stop(gameObject);
            if(isAnim) {
                // The board starts 40 units below its origin and fades in while it rises over 0.25
                // seconds. At nowValue 0.5 it sits 20 units below the origin with alpha 0.5.
                Vector3 tmpPos = m_Origin + Vector3.down * 40.0f;
                transform.localPosition = tmpPos;
                SetAlphaColor(0.0f);
                m_ModelRootTrans.gameObject.SetActive(true);
                iTween.ValueTo(gameObject, 
                    iTween.Hash("from",0.0f, "to",1.0f, "time",0.25f, "easetype",iTween.EaseType.easeOutQuad, 
                        "onupdate",(System.Action<float>)((float nowValue)=>{
                            SetAlphaColor(nowValue);
                            transform.localPosition = tmpPos * (1.0f - nowValue) + m_Origin * nowValue;
                        }), "oncomplete",(System.Action)(()=>{
                            // The icon effect is turned on only after the slide finishes, and only
                            // when both the mana cost and the golem cost are affordable.
                            if(m_ManaCost.IsEnough && m_GolemCost.IsEnough) {
                                m_UnitBoardType.SetEnableEffect(true);
                            }
                        })
                    )
                );
            } else {
                // Without animation the board jumps straight to the fully shown state and applies
                // the same effect rule.
                transform.localPosition = m_Origin;
                SetAlphaColor(1.0f);
                m_ModelRootTrans.gameObject.SetActive(true);
                if(m_ManaCost.IsEnough && m_GolemCost.IsEnough) {
                    m_UnitBoardType.SetEnableEffect(true);
                }
            }
        }

        /// <summary>
        /// 非表示
        /// </summary>
        /// <param name="isAnim">アニメーションするか</param>
        /// <param name="callback">アニメーション終了後のコールバック</param>
        public void Hide(bool isAnim, System.Action callback) {
            // The 3D model is hidden at once rather than faded, and the effect is switched off
            // before the fade starts.
            m_ModelRootTrans.gameObject.SetActive(false);
            iTween.Stop(gameObject);
            m_UnitBoardType.SetEnableEffect(false);
            if(isAnim) {
                Vector3 tmpPos = m_Origin + Vector3.down * 40.0f;
                // As the value falls from 1 to 0, the board slides from its origin down to 40
                // units below, the reverse of Show.
                transform.localPosition = m_Origin;
                iTween.ValueTo(gameObject, 
                    iTween.Hash("from",1.0f, "to",0.0f, "time",0.25f, "easetype",iTween.EaseType.easeOutQuad, 
                        "onupdate",(System.Action<float>)((float nowValue)=>{
                            SetAlphaColor(nowValue);
                            transform.localPosition = tmpPos * (1.0f - nowValue) + m_Origin * nowValue;
                        }), "oncomplete",(System.Action)(()=>{
                            // The callback is invoked only on the animated path, once the fade
                            // ends; the non-animated branch does not call it.
                            if(callback != null) { callback(); }
                        })
                    )
                );
            } else {
                transform.localPosition = m_Origin;
                SetAlphaColor(0.0f);
            }
        }

        /// <summary>
        /// 透明度のセット
        /// </summary>
        /// <param name="alpha">透明度</param>
        private void SetAlphaColor(float alpha) {
            // Only the alpha channel changes. Each colour's RGB is read back and kept, so the red
            // cost colour set by SetCost survives a fade.
            m_UnitBoardType.SetAlphaColor(alpha);
            m_ManaCost.SetAlphaColor(alpha);
            m_GolemCost.SetAlphaColor(alpha);
            m_Level.SetAlphaColor(alpha);
            m_Board.color  = new Color(m_Board.color.r,  m_Board.color.g,  m_Board.color.b,  alpha);
            m_Line.color   = new Color(m_Line.color.r,   m_Line.color.g,   m_Line.color.b,   alpha);
            m_Shadow.color = new Color(m_Shadow.color.r, m_Shadow.color.g, m_Shadow.color.b, alpha);
        }

        /// <summary>
        /// ボードをタッチしたとき
        /// </summary>
        public void OnTouchBoardStart() {
            // Both touch handlers pass the board's unit type, so the view can tell which board was
            // touched.
            m_View.OnTouchUnitBoardStart(m_UnitType);
        }

        /// <summary>
        /// ボードのタッチを終了したとき
        /// </summary>
        public void OnTouchBoardEnd() {
            m_View.OnTouchUnitBoardEnd(m_UnitType);
        }

        /// <summary>
        /// ボードを押したときのアニメーション
        /// </summary>
        public void PlayTouchAnim() {
            // SE
            App.PlaySound("SELECT", 1.0f, false);
            // アニメーション再生
            m_Animation.Stop();
            // Stopping first means the SelectButton clip plays again from its start even if it was
            // already running.
            m_Animation.Play("SelectButton");
        }
    }
}
