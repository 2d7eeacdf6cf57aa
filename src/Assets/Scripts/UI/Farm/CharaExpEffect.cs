/*
 * Flies a footer character's thumbnail from this object's position toward a point 800 units above
 * that character and then onto it, over 1.5 seconds. The icon grows and then shrinks on the way.
 * When the flight ends, the exp amount goes to the character and this object destroys itself. The
 * character's large image is shown without a balloon as the flight starts.
 */
using UnityEngine;

namespace Tallafen.Farm
{
    public class CharaExpEffect : MonoBehaviour
    {
        public void StartAnim(FooterChara targetChara, int expCount)
        {
            SpriteRenderer icon = transform.FindChild("Icon").GetComponent<SpriteRenderer>();
            icon.sprite = targetChara.ThumbSprite;

            Vector3 basePos = transform.position;
            Vector3 baseScale = transform.localScale;
            Vector3 targetPos = targetChara.WorldPosition();
            Vector3 relayPos = new Vector3(targetChara.transform.position.x, targetChara.transform.position.y + 800f, basePos.z);

            App.PlaySound("FARM_EXP_APPEAR");
            targetChara.ShowLargeChara(false);
            iTween.ValueTo(gameObject, iTween.Hash(
                              "from", 0f,
                              "to", 1.0f,
                              "time", 1.5f,
                              "easetype", iTween.EaseType.linear,
                              "onupdate", (System.Action<float>)((float n) =>
              {
                  Vector3 pos = transform.position;

                  // Each update pulls the current position part way toward the relay point and
                  // then toward the target. The x pull uses an ease-in sine, the y pull uses n
                  // cubed and the target pull uses n squared. At n = 1 the last pull is full, so
                  // the icon ends exactly on the target.
                  float t = 1.0f - Mathf.Cos(n / 2f * Mathf.PI);
                  float t2 = n * n;
                  float t3 = n * n * n;
                  pos.x += t * (relayPos.x - pos.x);
                  pos.y += t3 * (relayPos.y - pos.y);
                  pos += t2 * (targetPos - pos);

                  transform.position = new Vector3(pos.x, pos.y, basePos.z);

                  float scaleRatio = 0f;
                  // Scale rises from 1 to 1.5 at n = 0.5 and then falls to 1.5 - 0.5 * 2.8 = 0.1
                  // at n = 1.
                  if (n < 0.5f)
                  {
                      scaleRatio = 1f + n;
                  }
                  else
                  {
                      scaleRatio = 1.5f - (n - 0.5f) * 2.8f;
                  }
                  transform.localScale = baseScale * scaleRatio;
              }),
                              "oncomplete", (System.Action)(() =>
             {
                 targetChara.OnGetExp(expCount);
                 Destroy(gameObject);
             })));
        }
    }
}
