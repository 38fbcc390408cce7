/*
 * Declares what a single spiking neuron offers to the network and training code: its index, owning
 * network, state, simulation method and input weights keyed by synapse. It can run on a list of
 * input spikes or process one spike at a time, returning spike stats. From a NeuronFiringHistory
 * it computes post-spike derivatives and per-synapse output spike time derivatives, each with a
 * plain and a Numerical variant. Clone and ResetState let one neuron be copied or rerun from its
 * initial state.
 */
using System.Collections.Generic;
using SpikingNeuronNetwork.Lib.Training;

namespace SpikingNeuronNetwork.Lib.Interfaces
{
    public interface ISpikingNeuron
    {
        int NeuronIndex { get; set; }
        SpikingNeuronNetwork NeuronNetwork { get; set; }
        bool Verbose { get; set; }
        NeuronState State { get; }
        SimulationMethod Method { get; set; }
        double PostSpikeState { get; }
        double InitialState { get; }
        bool IsStandAloneNeuron { get; }
        double RemainingTimeToSpike { get; }
        double NextSpikeTime { get; }
        int NumInputs { get; }
        Dictionary<Synapse, double> Weights { get; }

        ISpikingNeuron Clone();
        void ResetState();
        List<Spike> RunThetaNeuron(List<Spike> inputSpikes, int maxNumOutputSpikes);
        IEnumerable<Spike> ProcessSpike(Spike spike, out SpikeStats spikeStats);
        List<double> CalculatePostSpikeDerivativesNumerical(NeuronFiringHistory neuronFiringHistory);
        List<double> CalculatePostSpikeDerivatives(NeuronFiringHistory neuronFiringHistory);
        Dictionary<Synapse, NeuronDerivativeParameters> CalculateOutputSpikeTimeDerivativesNumerical(NeuronFiringHistory neuronFiringHistory);
        Dictionary<Synapse, NeuronDerivativeParameters> CalculateOutputSpikeTimeDerivatives(NeuronFiringHistory neuronFiringHistory);
    }
}
