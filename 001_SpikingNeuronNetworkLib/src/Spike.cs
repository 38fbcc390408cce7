/*
 * Carries one spike's source neuron index and firing time, plus an Id that SpikePriorityQueue does
 * not keep.
 */
using SpikingNeuronNetwork.Lib.Interfaces;

namespace SpikingNeuronNetwork.Lib
{
    public class Spike
    {
        public int Id { get; set; }
        public int NeuronIndex { get; set; }
        public double Time { get; set; }

        public override string ToString()
        {
            return "Spike from index " + NeuronIndex + " at time " + Time + "\n";
        }
    }
}
