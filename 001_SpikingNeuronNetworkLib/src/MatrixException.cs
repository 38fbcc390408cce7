/*
 * An Exception subtype whose only constructor passes its message to the base Exception unchanged.
 */
using System;

namespace SpikingNeuronNetwork.Lib
{
    public class MatrixException : Exception
    {
        public MatrixException(string message)
            : base(message)
        {
        }
    }
}
