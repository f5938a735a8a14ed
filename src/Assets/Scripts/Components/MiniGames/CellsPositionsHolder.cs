/*
 * Gathers this object's direct children into Cells, in sibling order, on each enable; BaseMiniGame
 * waits until this array is non-empty before starting.
 */
using UnityEngine;

namespace Assets.Scripts.Components.MiniGames
{
    public class CellsPositionsHolder : MonoBehaviour
    {
        public Transform[] Cells;

        private void OnEnable()
        {
            Cells = new Transform[transform.childCount];
            for (int i = 0; i < transform.childCount; i++)
            {
                Cells[i] = transform.GetChild(i).transform;
                if (Cells[i] == null)
                {
                    Debug.LogError("CellsPositionsHolder child is null: " + i);
                }
            }
        }
    }
}
