/*
 * Pairs a list of input spikes with a list of output spikes under an Id, and formats each list as
 * one tab-indented line per spike showing its time and neuron index. Both lists must be set before
 * ToString is called, because ToList throws on null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SpikingNeuronNetwork.Lib
{
    public class SpikeSet
    {
        public int Id { get; set; }
        public List<Spike> InputSpikes { get; set; }
        public List<Spike> OutputSpikes { get; set; }

        public static string GetSpikeTimesString(IEnumerable<Spike> spikes)
        {
            var spikeStringBuilder = new StringBuilder();
            spikes.ToList().ForEach(x => spikeStringBuilder.AppendLine("\t" + x.Time + "(Neuron: " + x.NeuronIndex + ")"));
            return spikeStringBuilder.ToString();

        }


        public override string ToString()
        {
            return "Input Spikes:\n" + GetSpikeTimesString(InputSpikes) + "Output Spikes:\n" + GetSpikeTimesString(OutputSpikes);
        }

    }
}
