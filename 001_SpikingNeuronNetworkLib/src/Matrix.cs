using System;
using System.Collections.Generic;
using System.Linq;

namespace SpikingNeuronNetwork.Lib
{
    /// <summary>
    /// Dense matrix of doubles, indexed [row, col] from zero; holds the weights of a network.
    /// </summary>
    public class Matrix
    {
        private static readonly Random Random = new Random();
        private readonly double[,] _data;

        public int Rows
        {
            get { return _data.GetLength(0); }
        }

        public int Cols
        {
            get { return _data.GetLength(1); }
        }

        public double this[int row, int col]
        {
            get { return _data[row, col]; }
            set { _data[row, col] = value; }
        }

        private Matrix(int rows, int cols)
        {
            _data = new double[rows, cols];
        }

        public static Matrix ZeroMatrix(int rows, int cols)
        {
            return new Matrix(rows, cols);
        }

        public static Matrix ConstantMatrix(int rows, int cols, double value)
        {
            var matrix = new Matrix(rows, cols);
            for (var i = 0; i < rows; i++)
            {
                for (var j = 0; j < cols; j++)
                    matrix[i, j] = value;
            }

            return matrix;
        }

        /// <summary>
        /// Each entry is drawn with probability share, uniform in [-range, range); the others are 0.
        /// </summary>
        public static Matrix RandomMatrix(int rows, int cols, double range, double share)
        {
            var matrix = new Matrix(rows, cols);
            for (var i = 0; i < rows; i++)
            {
                for (var j = 0; j < cols; j++)
                    matrix[i, j] = Random.NextDouble() <= share ? 2 * range * (Random.NextDouble() - 0.5) : 0;
            }

            return matrix;
        }

        public Matrix GetRow(int row)
        {
            var rowMatrix = new Matrix(1, Cols);
            for (var j = 0; j < Cols; j++)
                rowMatrix[0, j] = _data[row, j];
            return rowMatrix;
        }

        public Matrix GetCol(int col)
        {
            var colMatrix = new Matrix(Rows, 1);
            for (var i = 0; i < Rows; i++)
                colMatrix[i, 0] = _data[i, col];
            return colMatrix;
        }

        /// <summary>
        /// Column indices of the entries in the first row that differ from value.
        /// </summary>
        public List<int> FindAllIndexOfNot(double value)
        {
            return Enumerable.Range(0, Cols).Where(j => _data[0, j] != value).ToList();
        }
    }
}
