/*
 * Keeps one neuron's index, its ordered spike statistics and its output spikes, and derives the
 * time span they cover. Both time properties return -1 when there is nothing to measure.
 */
using System.Collections.Generic;
using System.Linq;

namespace SpikingNeuronNetwork.Lib
{
    public class NeuronFiringHistory
    {

        private int _neuronIndex;

        private SortedSet<SpikeStats> _spikeStats;

        private List<Spike> _outputSpikes;

        public int NeuronIndex
        {
            get
            {
                return _neuronIndex;
            }
            set
            {
                _neuronIndex = value;
            }
        }

        public SortedSet<SpikeStats> SpikeStats {
            get
            {
                return _spikeStats;
            }
            set
            {
                _spikeStats = value;
            }

        }

        /// <summary>
        /// Takes the pre-spike time of the first entry in the set's sort order, so the result
        /// depends on how SpikeStats compares its elements.
        /// </summary>
        public double StartTime {

            get
            {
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
                // The output spikes are ordered by Time because the list itself carries no
                // ordering guarantee; with none, -1 is used so any real time wins.
                double outputSpikeTime = this.OutputSpikes != null && this.OutputSpikes.Count > 0 ? this.OutputSpikes.OrderBy(x => x.Time).Last().Time : -1;

                // The result is the larger of the last entry's post-spike time and the latest
                // output spike, e.g. 4.0 and 5.5 give 5.5; output spikes alone still give -1.
                if (this.SpikeStats != null && this.SpikeStats.Count > 0)
                    return this.SpikeStats.Last().PostSpikeState.Time > outputSpikeTime ? this.SpikeStats.Last().PostSpikeState.Time : outputSpikeTime;
                else
                    return -1;
            }
        }

        public List<Spike> OutputSpikes
        {
            get
            {
                return _outputSpikes;
            }
            set
            {
                _outputSpikes = value;
            }
        }

        /// <summary>
        /// Returns the keys whose OutputSpikes list is empty, so every entry needs a non-null
        /// OutputSpikes list.
        /// </summary>
        public static List<int> GetNonFiringNeuronIndices(Dictionary<int, NeuronFiringHistory> neuronFiringHistories)
        {
            return neuronFiringHistories.Where(x => x.Value.OutputSpikes.Count == 0).Select(x => x.Key).ToList();
            
        }
    }
}
