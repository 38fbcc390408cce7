/*
 * Selects numerical simulation or event-driven computation for neurons and error calculators.
 */
namespace SpikingNeuronNetwork.Lib
{
    public enum SimulationMethod
    {
        Numerical = 0,
        EventDriven = 1
    }
}
