/*
 * Holds two partial derivatives of a neuron's output spike time as plain settable doubles, one
 * taken against an input spike time and one against a weight.
 */
namespace SpikingNeuronNetwork.Lib.Training
{
    public class NeuronDerivativeParameters
    {
        private double _outputSpikeTimeToInputSpikeTimeDerivative;

        private double _outputSpikeTimeToWeightDerivative;

        public double OutputSpikeTimeToInputSpikeTimeDerivative {
            get { return _outputSpikeTimeToInputSpikeTimeDerivative; }
            set { _outputSpikeTimeToInputSpikeTimeDerivative = value; }
        }


        public double OutputSpikeTimeToWeightDerivative {
            get { return _outputSpikeTimeToWeightDerivative; }
            set { _outputSpikeTimeToWeightDerivative = value; }
        }
    }
}
