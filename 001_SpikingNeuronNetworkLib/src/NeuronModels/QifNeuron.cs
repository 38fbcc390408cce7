/*
 * Declares an abstract SpikingNeuron subtype that adds no members of its own.
 */
namespace SpikingNeuronNetwork.Lib.NeuronModels
{
    public abstract class QifNeuron : SpikingNeuron
    {
    }
}
