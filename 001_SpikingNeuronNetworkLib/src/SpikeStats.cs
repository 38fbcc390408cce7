/*
 * Records one input's effect on a neuron: the state just before and after the jump, the weight
 * used and the synapse it came through. CompareTo orders records by pre-input time, so sorting
 * puts them in arrival order. Null compares as smaller, and a non-SpikeStats object throws
 * ArgumentException. ToString prints the synapse, the time, both phases and the weight.
 */
using System;
using System.Linq;
using System.Text;
using SpikingNeuronNetwork.Lib.Interfaces;

namespace SpikingNeuronNetwork.Lib
{
    public class SpikeStats : IComparable
    {
        public NeuronState PreSpikeState { get; set; }
        public NeuronState PostSpikeState { get; set; }
        public double Weight { get; set; }
        public Synapse Synapse { get; set; }


        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.AppendLine("--->      Spike Time: " + Synapse + " at " + PreSpikeState.Time);
            builder.AppendLine("--->Pre -Spike Phase: " + PreSpikeState.StateVariable);
            builder.AppendLine("--->Post-Spike Phase: " + PostSpikeState.StateVariable);
            builder.Append("--->Weight: " + Weight);
            return builder.ToString();
        }

        public int CompareTo(object obj)
        {
            if (obj == null) return 1;

            var otherSpikeStats = obj as SpikeStats;
            if (otherSpikeStats != null)
                return PreSpikeState.Time.CompareTo(otherSpikeStats.PreSpikeState.Time);
            else
                throw new ArgumentException("Object is not a SpikeStats");
        }

    }
}
