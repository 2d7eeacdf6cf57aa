/*
 * Points this orthographic transform at the battle UI camera before the base class initializes or
 * refreshes it.
 */
using UnityEngine;

public class BattleOrthographicTransform : OrthographicTransform
{
    private void Awake()
    {
        InitCamera();
        Init();
    }

    public void Refresh()
    {
        InitCamera();
        base.Refresh();
    }

    protected void InitCamera()
    {
        // An already assigned camera is kept.
        if (m_camera != null)
            return;

        m_camera = BattleCameraUI.I.camera;
    }
}
