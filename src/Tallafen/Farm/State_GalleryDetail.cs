/*
 * Nested state under GalleryView. Entering shows the detail popup, and leaving hides it, which
 * stops its tweens and turns off paging and the arrows.
 */
using UnityEngine;
using Tallafen.Common;

namespace Tallafen.Farm
{
    public class State_GalleryDetail : State<GalleryView>
    {
        public State_GalleryDetail()
        {
        }

        public override void OnEnter()
        {
            Owner.GalleryDetailView.Show();
        }

        public override void OnExit()
        {
            Owner.GalleryDetailView.Hide();
        }
    }
}
