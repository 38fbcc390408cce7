/*
 * Holds one neuron's state variable, the phase for ThetaNeuron, and its time.
 */
namespace SpikingNeuronNetwork.Lib
{
    public class NeuronState
    {
        public double StateVariable { get; set; }
        public double Time { get; set; }


    }
}
