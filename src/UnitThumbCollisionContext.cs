/*
 * Shares one per-frame snapshot of thumbnail colliders, gathered from BattleController the first
 * time they are requested in a frame, and replays them to callers while skipping colliders that
 * carry the caller's own tag.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitThumbCollisionContext
{
    private static UnitThumbCollisionContext s_instance = new UnitThumbCollisionContext();
    public static UnitThumbCollisionContext GetInstance()
    {
        return s_instance;
    }

    private List<Collider> m_colliders = new List<Collider>(128);
    private int m_lastFrame = -1;

    public void EachThumbnailColliders(UnitThumbAnimator.ColliderCallback callback, object tag = null)
    {
        foreach (var collider in RequestColliders())
        {
            // object.Equals treats two nulls as equal, so a null tag skips colliders tagged null.
            // The callback gets the caller's tag, not the collider's.
            if (!object.Equals(tag, collider.Tag))
            {
                callback(collider.Pos, collider.Size, tag);
            }
        }
    }

    private List<Collider> RequestColliders()
    {
        // Comparing Time.frameCount refills the list at most once per frame; with no
        // BattleController it stays empty.
        if (Time.frameCount != m_lastFrame)
        {
            m_colliders.Clear();
            if (Singleton<BattleController>.GetInstance() != null)
            {
                Singleton<BattleController>.GetInstance().EachThumbnailColliders((pos, size, tag) =>
                {
                    m_colliders.Add(new Collider(pos, size, tag));
                });
            }
            m_lastFrame = Time.frameCount;
        }
        return m_colliders;
    }

    private struct Collider
    {
        public Vector3 Pos;
        public float Size;
        public object Tag;

        public Collider(Vector3 pos, float size, object tag)
        {
            Pos = pos;
            Size = size;
            Tag = tag;
        }
    }
}
