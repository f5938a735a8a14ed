/*
 * Wraps a 2D array so each dimension can start at any integer, subtracting the stored first index
 * on every access.
 */
using UnityEngine;

namespace Assets.Scripts.Components.BarSpinning
{
    public class ArrayWithAnyIndexes<T>
    {
        private readonly int _startIndx1;
        private readonly int _startIndx2;
        private T[,] _array;

        public ArrayWithAnyIndexes(int size1, int size2, int firstIndex1, int firstIndex2)
        {
            // Size 5 from first index -2 allocates 7 rows, and the indexer maps -2 to row 0.
            _array = new T[size1 + Mathf.Abs(firstIndex1), size2 + Mathf.Abs(firstIndex2)];
            _startIndx1 = firstIndex1;
            _startIndx2 = firstIndex2;
        }

        public T this[int index1, int index2]
        {
            get { return _array[index1 - _startIndx1, index2 - _startIndx2]; }

            set { _array[index1 - _startIndx1, index2 - _startIndx2] = value; }
        }
    }
}
