/*
 * Holds a grid size as column and row counts and prints it as "[CxR]", e.g. 5 columns and 3 rows
 * give "[5x3]". Two sizes count as equal when both counts match.
 */
using System;

namespace Assets.Scripts.Components.BarSpinning
{
    [Serializable]
    public class BarSize
    {
        public int Colums;
        public int Rows;
        public BarSize(int colums, int rows)
        {
            Colums = colums;
            Rows = rows;
        }

        public override string ToString()
        {
            return $"[{Colums}x{Rows}]";
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            BarSize other = (BarSize) obj;
            return Colums == other.Colums && Rows == other.Rows;
        }
    }
}
