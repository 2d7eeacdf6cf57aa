/*
 * Battle-start effect. On OnStart it shows the flag sprite configured for the battle's winType,
 * activates itself, and hands Util.SetTimeout a callback that plays BATTLE_START with 2.5 as the
 * delay.
 */
using System;
using System.Collections.Generic;
using Tallafen.Common;
using UnityEngine;

namespace Tallafen.Battle
{

public class WholeEffectStartBattleObject : WholeEffectObject
{
    #region Serializeable

    [Serializable]
    private class FlagSpritePrefab
    {
        public WinType m_WinType;
        public Sprite m_Sprite;
    }

    #endregion

    #region Serialize

    [SerializeField] private List<FlagSpritePrefab> m_FlagSpritePrefabs;

    [SerializeField] private SpriteRenderer m_Flag;
    [SerializeField] private SpriteRenderer m_FlagFx;

    #endregion

    #region MonoBehaviour

    #endregion

    #region Method

    public override void OnStart()
    {
        foreach (var flagSpritePrefab in m_FlagSpritePrefabs)
        {
            // The first entry matching winType is used; with no match, both renderers keep their
            // current sprites.
            if (flagSpritePrefab.m_WinType == (WinType)Singleton<BattleController>.I.battleData.winType)
            {
                m_Flag.sprite = flagSpritePrefab.m_Sprite;
                m_FlagFx.sprite = flagSpritePrefab.m_Sprite;
                break;
            }
        }
        Util.SetTimeout(() =>
        {
            App.PlaySound("BATTLE_START");
        }, 2.5f);
        // The base OnStart isn't called, so the activation happens here.
        gameObject.SetActive(true);
    }

    #endregion
}

}
