/*
 * Scores desired against actual output spikes and gives the error's derivative per output spike
 * time, under a settable simulation method.
 */
using System.Collections.Generic;

namespace SpikingNeuronNetwork.Lib.Interfaces
{
    public interface ISpikingError
    {
        SimulationMethod SimulationMethod { get; set; }
        double GetError(List<Spike> desiredOutputSpikes, List<Spike> actualOutputSpikes);
        List<double> GetErrorToOutputSpikeTimeDerivative(List<Spike> desiredOutputSpikes, List<Spike> actualOutputSpikes);
    }
}
