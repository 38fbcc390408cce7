/*
 * Exception subclass that only passes its message to the base Exception.
 */
using System;

namespace SpikingNeuronNetwork.Lib
{
    public class MException : Exception
    {
        public MException(String message) : base(message)
        {
        }
    }
}
