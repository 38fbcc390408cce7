/*
 * Exposes per-synapse error derivatives that training algorithms read to update weights.
 */
using System.Collections.Generic;

namespace SpikingNeuronNetwork.Lib.Interfaces
{
    public interface IErrorDerivativeParameters
    {
        List<Synapse> GetSynapses();
        double GetErrorDerivative(Synapse synapse);
    }
}
