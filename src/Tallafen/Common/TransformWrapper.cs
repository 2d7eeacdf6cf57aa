/*
 * Extension methods on Unity's Transform that change world position, local position or local scale
 * one axis at a time, or add an offset to local position. Transform hands back these vectors as
 * copies, so each method reads the current vector, builds a new one with the chosen axes replaced
 * or shifted, and assigns it back. The optional-argument overloads default to float.NaN, which
 * means keep this axis, so a caller names only the axes it wants to change.
 */
using UnityEngine;

namespace Tallafen.Common
{
    public static class TransformWrapper
    {

        #region Position
        public static void SetPosition(this Transform transform, Vector3 newPosition)
        {
            transform.position = newPosition;
        }
        /// <summary>
        /// Calling with no arguments picks this overload and leaves the position as it was.
        /// SetPosition(y: 2f) on (1,5,3) gives (1,2,3). A NaN passed on purpose is also treated as
        /// keep, so NaN cannot be written through here.
        /// </summary>
        public static void SetPosition(this Transform transform, float x = float.NaN, float y = float.NaN, float z = float.NaN)
        {
            // Each axis is overwritten below, so the zero start value never survives.
            Vector3 pos = Vector3.zero;

            pos.x = float.IsNaN(x) ? transform.position.x : x;
            pos.y = float.IsNaN(y) ? transform.position.y : y;
            pos.z = float.IsNaN(z) ? transform.position.z : z;

            transform.position = pos;
        }

        public static void SetPositionX(this Transform transform, float x)
        {
            // Assigning transform.position.x directly would not compile, because position returns
            // a copy of the vector, so a full new vector is assigned instead.
            Vector3 pos = new Vector3(x, transform.position.y, transform.position.z);
            transform.position = pos;
        }

        public static void SetPositionY(this Transform transform, float y)
        {
            Vector3 pos = new Vector3(transform.position.x, y, transform.position.z);
            transform.position = pos;
        }

        public static void SetPositionZ(this Transform transform, float z)
        {
            Vector3 pos = new Vector3(transform.position.x, transform.position.y, z);
            transform.position = pos;
        }
        #endregion

        #region LocalPosition
        public static void SetLocalPosition(this Transform transform, Vector3 newPosition)
        {
            transform.localPosition = newPosition;
        }
        /// <summary>
        /// Same NaN-as-keep rule as SetPosition, but in the parent's space rather than world space.
        /// </summary>
        public static void SetLocalPosition(this Transform transform, float x = float.NaN, float y = float.NaN, float z = float.NaN)
        {
            Vector3 pos = Vector3.zero;

            pos.x = float.IsNaN(x) ? transform.localPosition.x : x;
            pos.y = float.IsNaN(y) ? transform.localPosition.y : y;
            pos.z = float.IsNaN(z) ? transform.localPosition.z : z;

            transform.localPosition = pos;
        }

        /// <summary>
        /// Only x is replaced; y and z are read back from localPosition, so values set earlier in
        /// the frame are kept.
        /// </summary>
        public static void SetLocalPositionX(this Transform transform, float x)
        {
            Vector3 pos = new Vector3(x, transform.localPosition.y, transform.localPosition.z);
            transform.localPosition = pos;
        }

        public static void SetLocalPositionY(this Transform transform, float y)
        {
            Vector3 pos = new Vector3(transform.localPosition.x, y, transform.localPosition.z);
            transform.localPosition = pos;
        }

        public static void SetLocalPositionZ(this Transform transform, float z)
        {
            Vector3 pos = new Vector3(transform.localPosition.x, transform.localPosition.y, z);
            transform.localPosition = pos;
        }

        /// <summary>
        /// Adds an offset to each named axis, and skipped axes keep their value. For example, local
        /// (1,2,3) with AddLocalPosition(y: 5f) becomes (1,7,3).
        /// </summary>
        public static void AddLocalPosition(this Transform transform, float x = float.NaN, float y = float.NaN, float z = float.NaN)
        {
            Vector3 pos = Vector3.zero;
            pos.x = float.IsNaN(x) ? transform.localPosition.x : (transform.localPosition.x + x);
            pos.y = float.IsNaN(y) ? transform.localPosition.y : (transform.localPosition.y + y);
            pos.z = float.IsNaN(z) ? transform.localPosition.z : (transform.localPosition.z + z);
            transform.localPosition = pos;
        }

        public static void AddLocalPositionX(this Transform transform, float x)
        {
            Vector3 pos = new Vector3((transform.localPosition.x + x), transform.localPosition.y, transform.localPosition.z);
            transform.localPosition = pos;
        }

        public static void AddLocalPositionY(this Transform transform, float y)
        {
            Vector3 pos = new Vector3(transform.localPosition.x, (transform.localPosition.y + y), transform.localPosition.z);
            transform.localPosition = pos;
        }

        public static void AddLocalPositionZ(this Transform transform, float z)
        {
            Vector3 pos = new Vector3(transform.localPosition.x, transform.localPosition.y, (transform.localPosition.z + z));
            transform.localPosition = pos;
        }
        #endregion

        #region localScale
        public static void SetLocalScale(this Transform transform, Vector3 newScale)
        {
            transform.localScale = newScale;
        }

        /// <summary>
        /// Same keep-on-NaN rule applied to scale, so SetLocalScale(x: 2f) on (1,1,1) gives
        /// (2,1,1).
        /// </summary>
        public static void SetLocalScale(this Transform transform, float x = float.NaN, float y = float.NaN, float z = float.NaN)
        {
            Vector3 pos = Vector3.zero;
            pos.x = float.IsNaN(x) ? transform.localScale.x : x;
            pos.y = float.IsNaN(y) ? transform.localScale.y : y;
            pos.z = float.IsNaN(z) ? transform.localScale.z : z;
            transform.localScale = pos;
        }

        public static void SetLocalScaleX(this Transform transform, float x)
        {
            Vector3 pos = new Vector3(x, transform.localScale.y, transform.localScale.z);
            transform.localScale = pos;
        }

        public static void SetLocalScaleY(this Transform transform, float y)
        {
            Vector3 pos = new Vector3(transform.localScale.x, y, transform.localScale.z);
            transform.localScale = pos;
        }

        public static void SetLocalScaleZ(this Transform transform, float z)
        {
            Vector3 pos = new Vector3(transform.localScale.x, transform.localScale.y, z);
            transform.localScale = pos;
        }
        #endregion
    }
}
