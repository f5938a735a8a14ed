/*
 * Draws one win line as a grid of image cells, columns by rows, with the cell on the line's row in
 * each column tinted in the line's color and every other cell in a default color.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public class PayTableLine : MonoBehaviour
    {
        [SerializeField]
        private GameObject _cellPrefab;
        [SerializeField]
        private Vector2 _cellsPadding;
        [SerializeField]
        private Transform _cellPosition;
        [SerializeField]
        private Color _defaultColor = Color.white;
        [SerializeField]
        private Vector2 _cellSize = new Vector2(60f, 60f);

        public void GenerateComboLine(int columns, int rows, int[] line, Color color)
        {
            for (int i = 0; i < columns; i++)
            {
                for (int j = 0; j < rows; j++)
                {
                    GameObject cell = Instantiate(_cellPrefab);
                    Image cellImage = cell.GetComponent<Image>();
                    if (cellImage == null)
                    {
                        Destroy(cell);
                        continue;
                    }
                    // A line shorter than the column count leaves the remaining columns empty;
                    // the cells made for them are destroyed again.
                    if (line.Length <= i)
                    {
                        Destroy(cell);
                        continue;
                    }
                    cellImage.color = line[i] == j ? color : _defaultColor;
                    // Offset of cell (i, j) from _cellPosition; with 5x5 padding and 60x60 cells,
                    // cell (2, 1) lands at (130, 65). It is set while the cell has no parent, so
                    // it acts as the local position, which SetParent with false then keeps
                    // relative to this line.
                    cell.transform.position = _cellPosition.localPosition + new Vector3(_cellsPadding.x * i + i * _cellSize.x, _cellsPadding.y * j + j * _cellSize.y, 0);
                    cell.transform.SetParent(transform, false);
                    cell.SetActive(true);
                }
            }
        }
    }
}
