using System;

namespace Autodesk.BIMContent.Revit.Core.Utils
{
    internal static class MathUtils
    {
        #region Public Methods

        /// <summary>
        /// Clamps a value between the specified 'min' and 'max'
        /// </summary>
        /// <param name="x">value to clamp</param>
        /// <param name="min">lower bound</param>
        /// <param name="max">upper bound</param>
        /// <returns>bounded value</returns>
        public static double Clamp(double x, double min, double max)
        {
            // Max is applied before Min, so when min exceeds max the result is max: Clamp(5, 10,
            // 2) returns 2. A NaN input returns NaN.
            return Math.Min(Math.Max(x, min), max);
        }

        /// <summary>
        /// Clamps a value between 0 and 1
        /// </summary>
        /// <param name="x">value to clamp</param>
        /// <returns>bounded value</returns>
        public static double Clamp01(double x)
        {
            return Clamp(x, 0.0, 1.0);
        }

        /// <summary>
        /// Multiplies two 4x4 matrices stored as row-major arrays
        /// </summary>
        /// <param name="a">first matrix</param>
        /// <param name="b">second matrix</param>
        /// <returns>product matrix</returns>
        public static double[] Multiply4x4(double[] a, double[] b)
        {
            double[] m = new double[16];

            for (int i = 0; i < 4; ++i)
            {
                for (int j = 0; j < 4; ++j)
                {
                    double p = 0.0;

                    for (int k = 0; k < 4; ++k)
                    {
                        // Entry (i, j) sits at i*4+j, and both arrays need at least 16 elements.
                        // The result is a·b, so swapping the arguments changes it.
                        p += a[i * 4 + k] * b[k * 4 + j];
                    }

                    m[i * 4 + j] = p;
                }
            }

            return m;
        }

        #endregion Public Methods
    }
}
