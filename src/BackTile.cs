/*
 * Slides this tile along local x with a short iTween ease, either back to a recorded origin or 34
 * units left or right of it. Init records the origin and must run before any slide.
 */
using System;
using UnityEngine;

public class BackTile : MonoBehaviour
{
    public enum Position
    {
        LEFT,
        RIGHT,
    }
    
    private readonly float SLIDE_LENGTH = 34f;
    
    private Vector3 m_Origin;

    public void Init()
    {
        this.m_Origin = base.transform.localPosition;
    }

    public void ResetPosition()
    {
        this.SlideAnim(this.m_Origin);
    }

    public void SetPosition(Position pos)
    {
        if(pos == Position.LEFT) {
            // An origin x of 10 gives a target x of -24; RIGHT would give 44.
            this.SlideAnim(this.m_Origin - new Vector3(this.SLIDE_LENGTH, 0, 0));
        }
        else {
            this.SlideAnim(this.m_Origin + new Vector3(this.SLIDE_LENGTH, 0, 0));
        }
    }

    private void SlideAnim(Vector3 targetPos)
    {
        // Halts any running slide so that two tweens never write the position at once.
        iTween.Stop(this.gameObject);
        Vector3 localPosition = base.transform.localPosition;
        iTween.ValueTo(this.gameObject, iTween.Hash(new object[]{
            "from", localPosition,
            "to", targetPos,
            "time", 0.04f,
            "easetype", iTween.EaseType.easeOutCubic,
            "onupdate",
            new Action<Vector3>(delegate(Vector3 nowPos)
            {
                base.transform.localPosition = nowPos;
            })
        }));
    }
}
