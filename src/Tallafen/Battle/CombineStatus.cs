/*
 * Shows a combined unit's status card. Init picks type-specific backgrounds, clones the unit's
 * model into the card and hides everything. Play fills in the attack and HP digits and the combine
 * name, then starts the animations. The end callback fires from the EndAnimation animation event;
 * when skipping, it fires three seconds after the animations jump to their end. Reset turns off
 * both cameras and destroys the card after a delay of 2.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Tallafen.Battle
{
  public class CombineStatus : MonoBehaviour
  {
    [SerializeField]
    private List<BgInfo> m_BgInfos;

    [SerializeField]
    private List<SpriteRenderer> m_AtkNums;

    [SerializeField]
    private List<SpriteRenderer> m_HpNums;

    [SerializeField]
    private SpriteRenderer m_CombineName;

    [SerializeField]
    private GameObject m_RyuuhaiBg;

    [SerializeField]
    private SpriteRenderer m_MadBg;

    [SerializeField]
    private List<SpriteRenderer> m_MadTypeBgs;

    [SerializeField]
    private Transform m_CharaPoint;

    [SerializeField]
    private List<Sprite> m_AtkSprite;

    [SerializeField]
    private List<Sprite> m_HpSprite;

    [SerializeField]
    private List<Sprite> m_CombineNameSprite;


    [SerializeField]
    private Camera m_Camera;

    [SerializeField]
    private Camera m_UICamera;




    private Unit m_Unit;
    private UnitModel m_UnitModel;
    private Action m_Callback;
    private Animator m_Animator;
    private CombineManager m_Manager;



    public void Init(CombineManager manager)
    {

      m_Manager = manager;
      m_Unit = manager.combineUnit;
      m_Camera.enabled = false;
      m_UICamera.enabled = false;
      // First throws when no BgInfo matches the unit's type, so every type needs an entry.
      var b = m_BgInfos.Where(info => info.type == m_Unit.type).First();
      m_RyuuhaiBg.renderer.material = b.ryuuhaiMaterial;
      foreach (var sr in m_MadTypeBgs)
      {
        sr.sprite = b.madTypeSprite;
      }

      // A copy of the model is shown, so the battle unit's own model stays where it is.
      m_UnitModel = Instantiate(m_Unit.unitModel) as UnitModel;
      m_UnitModel.transform.parent = m_CharaPoint;
      m_UnitModel.transform.localPosition = Vector3.zero;
      m_UnitModel.transform.localRotation = Quaternion.Euler(Vector3.zero);
      m_UnitModel.Init();

      // Digit slots start blank, and slots past the number's length stay blank. With three slots,
      // an attack of 85 fills only slots 0 and 1.
      m_AtkNums.ForEach(sr => sr.sprite = null);
      m_HpNums.ForEach(sr => sr.sprite = null);
      m_Animator = GetComponent<Animator>();
      gameObject.SetActive(false);
    }

    public void Play(Action callback = null)
    { 
      m_Callback = callback;
      m_Camera.enabled = true;
      m_UICamera.enabled = true;
      int count = 0;
      // Each decimal digit, left to right, picks the sprite at its value, so 352 sets slots 0, 1
      // and 2 to sprites 3, 5 and 2. Values must be non-negative and have no more digits than
      // there are slots.
      foreach (char c in m_Unit.baseAttack.ToString().ToCharArray())
      {
        var n = Convert.ToInt16(c.ToString());
        m_AtkNums[count++].sprite = m_AtkSprite[n];
      }
      count = 0;
      foreach (char c in m_Unit.maxHpBase.ToString().ToCharArray())
      {
        var n = Convert.ToInt16(c.ToString());
        m_HpNums[count++].sprite = m_HpSprite[n];
      }


      var comname = Singleton<UnitTypeHelper>.I.TypeToId(m_Unit.boneType, m_Unit.type);
      // The type id is one-based: id 1 selects the first name sprite.
      m_CombineName.sprite = m_CombineNameSprite[comname - 1];
      gameObject.SetActive(true);
      string typestr = Singleton<UnitTypeHelper>.I.TypeToParam(m_Unit.boneType, m_Unit.type);
      if (m_Manager.isSkipping)
      {
        // A normalized time of 1.0 jumps both animations to their end, and _WaitFinish supplies
        // the end callback three seconds later.
        m_Animator.Play(Animator.StringToHash(typestr), -1, 1.0f);
        m_UnitModel.m_UnitAnimator.Play(UnitModel.State.Combine.ToString(), -1, 1.0f);
        StartCoroutine(_WaitFinish());
      }
      else
      {
        m_Animator.Play(Animator.StringToHash(typestr));
        m_UnitModel.m_UnitAnimator.SetTrigger(UnitModel.State.Combine.ToString());
      }
    }

    public void Reset()
    {
      m_Camera.enabled = false;
      m_UICamera.enabled = false;
      Util.SetTimeout(() => DestroyObject(gameObject), 2);
    }


    #region Animation Event

    protected void EndAnimation()
    {
      if (m_Callback != null)
      {
        m_Callback();
      }
    }

    protected void PlaySound(string key)
    {
      // A null or empty key plays nothing.
      if (string.IsNullOrEmpty(key))
      {
        return;
      }
      App.PlaySound(key, 1f, false);
    }

    #endregion //Animation Event

    private IEnumerator _WaitFinish()
    {
      yield return new WaitForSeconds(3.0f);
      EndAnimation();
    }

    [Serializable]
    private class BgInfo
    {
      public Unit.Type type;
      public Material ryuuhaiMaterial;
      public Sprite madTypeSprite;
    }
  }
}
