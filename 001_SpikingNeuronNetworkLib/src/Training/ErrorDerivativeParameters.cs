/*
 * Stores the two factors of a chain-rule product: the error's derivative for each output neuron
 * and the output time's derivative for each synapse.
 */
using System.Collections.Generic;
using System.Linq;
using SpikingNeuronNetwork.Lib.Interfaces;

namespace SpikingNeuronNetwork.Lib.Training
{
    public class ErrorDerivativeParameters : IErrorDerivativeParameters
    {
        public Dictionary<int, double> ErrorToOutputSpikeTimeDerivatives { get; set; }
        public Dictionary<Synapse, double> OutputSpikeTimeToWeightDerivatives { get; set; }

        public ErrorDerivativeParameters()
        {
            ErrorToOutputSpikeTimeDerivatives = new Dictionary<int, double>();
            OutputSpikeTimeToWeightDerivatives = new Dictionary<Synapse, double>();
        }

        public List<Synapse> GetSynapses()
        {
            return OutputSpikeTimeToWeightDerivatives.Keys.ToList();
        }

        /// <summary>
        /// Multiplies the derivative of the synapse's target neuron by the synapse's own factor. A
        /// missing key throws KeyNotFoundException.
        /// </summary>
        public double GetErrorDerivative(Synapse synapse)
        {
            return ErrorToOutputSpikeTimeDerivatives[synapse.OutputNeuronIndex]*OutputSpikeTimeToWeightDerivatives[synapse];
        }
    }
}
