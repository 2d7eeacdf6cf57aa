/*
 * Stages the units entering a five-combine. Init places a crystal and puts each unit's model, a
 * type aura and a type fireball at matching points, then keeps the effect hidden. Play shows it
 * and puts the models into the Wish state. Reset returns each model under its unit and destroys
 * the effect.
 */
using Tallafen.Battle;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Tallafen.Battle
{
  public class CombineStartEffect : CombineEffectBase
  {
    [SerializeField]
    private Transform m_CrystalField;

    [SerializeField]
    public GameObject m_CrystalPrefab;

    [SerializeField]
    public Material m_CrystalMaterial;

    [SerializeField]
    private Transform[] m_GolemPoints;
    [SerializeField]
    private Transform[] m_FireBallPoints;

    private GameObject m_crystal;

    private List<UnitModel> m_UnitModels;

    public override void Init(List<Unit> units, Action callback)
    {
      m_Callback = callback;
      m_UnitModels = new List<UnitModel>();
      m_crystal = (GameObject)Instantiate(m_CrystalPrefab);
      m_crystal.renderer.material = m_CrystalMaterial;
      m_crystal.transform.parent = m_CrystalField;
      m_crystal.transform.localPosition = UnityEngine.Vector3.zero;
      Util.ChangeLayersRecursively(m_CrystalField, "BattleEffect");

      // Unit i uses golem point i and fireball point i, so both arrays need at least units.Count
      // entries.
      for (int i = 0; i < units.Count; i++)
      {
        var unitModel = units[i].unitModel;
        var pos = m_GolemPoints[i];

        var tar = AuraByType(units[i].type);
        tar.transform.parent = pos;
        tar.transform.localPosition = Vector3.zero;
        unitModel.transform.parent = pos;
        unitModel.transform.localPosition = Vector3.zero;
        unitModel.transform.localRotation = Quaternion.Euler(Vector3.zero);
        m_UnitModels.Add(unitModel);

        var pos2 = m_FireBallPoints[i];
        var vfx = FireBallByType(units[i].type);
        vfx.transform.parent = pos2;
        vfx.transform.localPosition = Vector3.zero;
      }

      // The effect stays hidden with its camera off until Play is called.
      gameObject.SetActive(false);
      m_Camera.enabled = false;
    }

    public override void Play()
    {
      m_Camera.enabled = true;
      gameObject.SetActive(true);
      m_UnitModels.ForEach(um => um.ChangeState(UnitModel.State.Wish));
    }

    public override void Reset()
    {
      m_Camera.enabled = false;
      base.Reset();

      foreach (var um in m_UnitModels)
      {
        // Models go back under their own unit's model transform before this object is destroyed,
        // so they are not destroyed along with it as children.
        um.transform.parent = um.unit.model;
        um.transform.localPosition = Vector3.zero;
        um.transform.localRotation = Quaternion.Euler(Vector3.zero);
      }
      DestroyObject(gameObject);
    }
  }
}
