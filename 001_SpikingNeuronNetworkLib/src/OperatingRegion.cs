/*
 * Names the four operating regions a spiking neuron can be in.
 */
namespace SpikingNeuronNetwork.Lib
{
    public enum OperatingRegion
    {
        SpikeGeneration = 0,
        Quiescent = 1,
        Refractory = 2,
        TonicSpiking = 3
    }
}
