/*
 * Holds a 4x4 transform as 16 doubles and derives Euler rotation angles from its upper-left 3x3
 * block. Arrays passed to the constructor or the implicit conversion are transposed, and their
 * nine rotation cells are clamped to [-1, 1]. Converting back to double[] returns a copy in stored
 * order without transposing again. The indexer applies the same clamping on writes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Autodesk.BIMContent.Revit.Core.Utils
{
    public class TransformationMatrix : IEnumerable<double>
    {
        #region Private Fields

        /// <summary>
        /// Indices of the 3x3 rotation block in a 16-element array. The set maps onto itself under
        /// transposition, so clamping before or after Transpose gives the same result.
        /// </summary>
        private static readonly ReadOnlyCollection<int> angleCells = new ReadOnlyCollection<int>(new[] { 0, 1, 2, 4, 5, 6, 8, 9, 10 });
        private readonly double[] array;

        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// When stored array[2] is exactly 1 or -1, ZAngle is forced to 0 and this angle takes the
        /// rotation from cells 4 and 5.
        /// </summary>
        public double XAngle
        {
            get
            {
                if (array[2].Equals(1))
                {
                    return -Math.Atan2(array[4], array[5]);
                }
                else if (array[2].Equals(-1))
                {
                    return -Math.Atan2(-array[4], array[5]);
                }
                else
                {
                    return -Math.Atan2(-array[6], array[10]);
                }
            }
        }

        /// <summary>
        /// Clamping keeps array[2] within [-1, 1], so Asin never yields NaN; for example, array[2]
        /// = 1 gives YAngle = -π/2.
        /// </summary>
        public double YAngle => -Math.Asin(array[2]);

        public double ZAngle
        {
            get
            {
                // Exact comparison, so a value such as 0.9999999 does not take this branch.
                if (Math.Abs(array[2]).Equals(1))
                    return 0;
                else
                    return -Math.Atan2(-array[1], array[0]);
            }
        }

        #endregion Public Properties

        #region Public Constructors

        public TransformationMatrix()
        {
            array = new double[16];
        }

        /// <summary>
        /// After transposing, input index 8 (row 2, column 0) becomes stored index 2, the cell the
        /// angle getters test.
        /// </summary>
        public TransformationMatrix(double[] array)
        {
            if (array.Length != 16)
                throw new ArgumentException(nameof(array));

            var src = Transpose(array);
            this.array = NormalizeArray(src);
        }

        #endregion Public Constructors

        #region Public Indexers

        public double this[int i]
        {
            get { return array[i]; }
            set
            {
                // Writes to rotation cells are clamped, so setting index 5 to 1.5 stores 1. Other
                // cells, such as 3, 7, 11 and 12–15, keep any value.
                if (angleCells.Contains(i))
                {
                    if (value > 1 || value < -1)
                        value = Clamp(value, -1, 1);
                }

                array[i] = value;
            }
        }
        #endregion Public Indexers

        #region Public Methods
        public static implicit operator double[](TransformationMatrix matrix)
        {
            // ToArray returns a copy, so changes to the result do not reach the matrix.
            return matrix.array.ToArray();
        }

        public static implicit operator TransformationMatrix(double[] array)
        {
            // A null array becomes an all-zero matrix instead of throwing.
            return new TransformationMatrix(Transpose(NormalizeArray(array ?? new double[16])));
        }
        public IEnumerator<double> GetEnumerator()
        {
            return ((IEnumerable<double>)array).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return array.GetEnumerator();
        }

        #endregion Public Methods

        #region Private Methods

        private static double Clamp(double val, double min, double max)
        {
            if (val.CompareTo(min) < 0) return min;
            else if (val.CompareTo(max) > 0) return max;
            else return val;
        }

        private static double[] NormalizeArray(double[] array)
        {
            double[] src = array.ToArray();

            for (int i = 0; i < src.Length; i++)
            {
                if (angleCells.Contains(i))
                {
                    if (src[i] > 1 || src[i] < -1)
                        src[i] = Clamp(src[i], -1, 1);
                }
            }

            return src;
        }

        /// <summary>
        /// Fixed 4x4 layout: the element at row i, column j moves to index j*4+i, so index 1 swaps
        /// with index 4.
        /// </summary>
        private static double[] Transpose(double[] array)
        {
            int m = 4;
            int n = 4;

            double[] ret = new double[array.Length];
            for (int i = 0; i < m; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    int index = i * n + j;
                    int transposedIndex = j * m + i;
                    ret[transposedIndex] = array[index];
                }
            }

            return ret;
        }

        #endregion Private Methods
    }
}
