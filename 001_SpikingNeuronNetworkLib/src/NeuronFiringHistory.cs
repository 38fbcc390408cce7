using System.Collections.Generic;
using System.Linq;

namespace SpikingNeuronNetwork.Lib
{
    public class NeuronFiringHistory
    {

        private int neuron_index;

        private SortedSet<SpikeStats> spike_stats;

        private List<Spike> output_spikes;

        public int NeuronIndex
        {
            get
            {
                return neuron_index;
            }
            set
            {
                this.neuron_index = value;
            }
        }

        public SortedSet<SpikeStats> SpikeStats {
            get
            {
                return spike_stats;
            }
            set
            {
                this.spike_stats = value;
            }

        }

        public double StartTime {

            get
            {
                // Takes the first element in the set's own sort order; -1 means no input activity
                // was recorded.
                if (this.SpikeStats != null && this.SpikeStats.Count > 0)
                    return this.SpikeStats.First().PreSpikeState.Time;
                else
                    return -1;
            }
        }

        public double EndTime
        {

            get
            {
                // Sorting makes this the latest output spike, whatever the list order; -1 if there
                // are none.
                double output_spike_time = this.OutputSpikes != null && this.OutputSpikes.Count > 0 ? this.OutputSpikes.OrderBy(x => x.Time).Last().Time : -1;

                // Takes the later of the last stat's post-spike time and the latest output spike,
                // e.g. 12.0 and 15.5 give 15.5. Without stats it is -1, even when output spikes
                // exist.
                if (this.SpikeStats != null && this.SpikeStats.Count > 0)
                    return this.SpikeStats.Last().PostSpikeState.Time > output_spike_time ? this.SpikeStats.Last().PostSpikeState.Time : output_spike_time;
                else
                    return -1;
            }
        }

        public List<Spike> OutputSpikes
        {
            get
            {
                return output_spikes;
            }
            set
            {
                this.output_spikes = value;
            }
        }

        public static List<int> GetNonFiringNeuronIndices(Dictionary<int, NeuronFiringHistory> neuronFiringHistories)
        {
            // Every history must have non-null OutputSpikes. The result holds dictionary keys, not
            // NeuronIndex values.
            return neuronFiringHistories.Where(x => x.Value.OutputSpikes.Count == 0).Select(x => x.Key).ToList();
            
        }
    }
}
