/*
 * Nested state under GalleryView. Entering shows the gallery list and leaving hides it; Show gets
 * true and Hide gets false.
 */
using UnityEngine;

namespace Tallafen.Farm
{
    public class State_GalleryList : State<GalleryView>
    {
        public State_GalleryList()
        {
        }

        public override void OnEnter()
        {
            Owner.GalleryListView.Show(true);
        }

        public override void OnExit()
        {
            Owner.GalleryListView.Hide(false);
        }
    }
}
