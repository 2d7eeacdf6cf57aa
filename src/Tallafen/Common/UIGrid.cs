/*
 * Lays out a transform's children in a grid of cellSize cells, filled row by row (Horizontal) or
 * column by column (Vertical). When maxPerCount is positive, it caps the items per row or per
 * column. Reposition collects the children (optionally only active ones, optionally sorted by
 * name) and sizes the grid through GetHorizontalItemCount and GetVerticalItemCount. It then shifts
 * the whole block so that the chosen pivot of the cell-centre block sits at the local origin, plus
 * offset. Reposition runs when called or when repositionNow is set, in the editor as well as at
 * runtime.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Tallafen.Common
{
    [ExecuteInEditMode]
    public class UIGrid : MonoBehaviour
    {
        public Arrangement arrangement;
        public PivotPosition pivotPosition = PivotPosition.Left;
        public Vector2 cellSize = new Vector2(200f, 200f);
        /// <summary>
        /// Items per row for Horizontal and per column for Vertical; zero or less means one line
        /// without limit.
        /// </summary>
        public int maxPerCount;
        public Vector3 offset = Vector3.zero;
        public bool hideInactive = true;
        public bool sorted = false;
        public bool repositionNow = false;

        public bool IsMultiLine
        {
            get { return 0 < maxPerCount; }
        }

        void Update()
        {
            // The flag is cleared before the layout runs, so each time it is set, the layout runs
            // once.
            if (this.repositionNow)
            {
                this.repositionNow = false;
                this.Reposition();
            }
        }

        public void Reposition()
        {
            Transform myTrans = this.transform;
            List<Transform> children = this.GetChildren(this.hideInactive);

            if (this.sorted)
            {
                // Sorts by GameObject name as text, so "Item10" comes before "Item2".
                children = children.OrderBy(t => t.name).ToList();
            }

            int count = children.Count();
            if (0 < count)
            {
                int horiItemCount = this.GetHorizontalItemCount(count);
                int vertItemCount = this.GetVerticalItemCount(count);
                float cellWidth = this.cellSize.x;
                float cellHeight = this.cellSize.y;

                // Width and height measure between cell centres, not cell edges: 3 columns of 200
                // give 400, and a single column gives 0.
                float width = (0 < horiItemCount) ? ((horiItemCount - 1.0f) * cellWidth) : 0;
                float height = (0 < vertItemCount) ? ((vertItemCount - 1.0f) * cellHeight) : 0;

                float offsetX = this.CalcOffsetX(width);
                float offsetY = this.CalcOffsetY(height);

                int vertIndex = 0;
                int horiIndex = 0;

                foreach (Transform trans in children)
                {
                    float posZ = trans.localPosition.z;
                    // Rows advance downward by subtracting from y, so row 0 sits on top; each
                    // child keeps its own z.
                    trans.localPosition = new Vector3((cellWidth * horiIndex) + offsetX, (-cellHeight * vertIndex) + offsetY, posZ) + this.offset;

                    switch (this.arrangement)
                    {
                        case Arrangement.Horizontal:
                            // Fills horiItemCount items and then wraps to the next row. For
                            // example, 5 children with maxPerCount 3 make a 3×2 grid, and child
                            // index 3 lands at (0, −cellHeight) before the offsets are added.
                            if (horiItemCount <= ++horiIndex)
                            {
                                vertIndex++;
                                horiIndex = 0;
                            }
                            break;

                        case Arrangement.Vertical:
                            // Fills vertItemCount items downward and then moves to the next
                            // column.
                            if (vertItemCount <= ++vertIndex)
                            {
                                vertIndex = 0;
                                horiIndex++;
                            }
                            break;
                    }

                }
            }
        }

        private List<Transform> GetChildren(bool hideInactive)
        {
            Transform myTrans = this.transform;
            List<Transform> list = new List<Transform>();

            for (int i = 0; i < myTrans.childCount; ++i)
            {
                Transform t = myTrans.GetChild(i);
                GameObject go = t.gameObject;

                // With hideInactive set, a child counts only when it and all its parents are
                // active; otherwise every child is kept.
                if (!hideInactive || (go.activeSelf && go.activeInHierarchy))
                {
                    list.Add(t);
                }
            }
            return list;
        }

        /// <summary>
        /// 利用数が0のとき横方向の要素数を計算します
        /// </summary>
        /// <param name="numChildren">利用数</param>
        /// <param name="isReserved">maxPerCountが利用数より多い時にmaxPerCountを返却する場合に指定</param>
        /// <returns>横方向の要素数</returns>
        public int GetHorizontalItemCount(int numChildren = 0, bool isReserved = false)
        {
            // A count of zero or less means the children are counted now, so the default argument
            // gives the current grid size.
            if (numChildren <= 0)
            {
                numChildren = this.GetChildren(this.hideInactive).Count;
            }

            int HorizontalItemCount = 0;
            if (0 < numChildren)
            {
                switch (this.arrangement)
                {
                    case Arrangement.Vertical:
                        // For Vertical, the columns number ceil(n / maxPerCount): 7 items at 3 per
                        // column give 3 columns. Without a cap, everything goes in one column.
                        HorizontalItemCount = (0 < this.maxPerCount) ? Mathf.CeilToInt((float)numChildren / this.maxPerCount) : 1;
                        break;

                    default:
                        // For Horizontal, a row holds maxPerCount items, or all n items when n is
                        // below the cap. isReserved keeps the full cap instead: 2 items with a cap
                        // of 4 give 2, or 4 with isReserved.
                        HorizontalItemCount = (0 < this.maxPerCount) && (isReserved || (this.maxPerCount <= numChildren)) ? this.maxPerCount : numChildren;
                        break;
                }
            }
            return HorizontalItemCount;
        }

        /// <summary>
        /// 利用数が0のとき縦方向の要素数を計算します
        /// </summary>
        /// <param name="numChildren">利用数</param>
        /// <param name="isReserved">maxPerCountが利用数より多い時にmaxPerCountを返却する場合に指定</param>
        /// <returns>縦方向の要素数</returns>
        public int GetVerticalItemCount(int numChildren = 0, bool isReserved = false)
        {
            if (numChildren <= 0)
            {
                numChildren = this.GetChildren(this.hideInactive).Count;
            }

            int verticalItemCount = 0;

            if (0 < numChildren)
            {
                // Mirrors GetHorizontalItemCount with the two axes swapped.
                switch (this.arrangement)
                {
                    case Arrangement.Vertical:
                        verticalItemCount = (0 < this.maxPerCount) && (isReserved || (this.maxPerCount <= numChildren)) ? this.maxPerCount : numChildren;
                        break;

                    default:
                        verticalItemCount = (0 < this.maxPerCount) ? Mathf.CeilToInt((float)numChildren / this.maxPerCount) : 1;
                        break;
                }
            }
            return verticalItemCount;
        }

        /// <summary>
        /// Centred pivots shift the block left by half its width, right-side pivots by its full
        /// width, and left-side pivots not at all. For example, width 400 with Center gives −200.
        /// </summary>
        private float CalcOffsetX(float width)
        {
            switch (this.pivotPosition)
            {
                case PivotPosition.Top:
                case PivotPosition.Bottom:
                case PivotPosition.Center:
                    return -width / 2;

                case PivotPosition.TopRight:
                case PivotPosition.Right:
                case PivotPosition.BottomRight:
                    return -width;

                case PivotPosition.BottomLeft:
                case PivotPosition.Left:
                case PivotPosition.TopLeft:
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Rows extend downward from y 0, so middle pivots raise the block by half its height and
        /// bottom pivots by its full height; top pivots keep 0.
        /// </summary>
        private float CalcOffsetY(float height)
        {
            switch (this.pivotPosition)
            {
                case PivotPosition.Left:
                case PivotPosition.Right:
                case PivotPosition.Center:
                    return height / 2;

                case PivotPosition.BottomLeft:
                case PivotPosition.BottomRight:
                case PivotPosition.Bottom:
                    return height;

                default:
                    return 0;
            }
        }

        public enum Arrangement
        {
            Horizontal,
            Vertical
        }

        /// <summary>
        /// Chooses which point of the block lands on the local origin, as applied by CalcOffsetX
        /// and CalcOffsetY.
        /// </summary>
        public enum PivotPosition
        {
            BottomLeft,
            Left,
            TopLeft,
            Top,
            TopRight,
            Right,
            BottomRight,
            Bottom,
            Center,
        }
    }
}
