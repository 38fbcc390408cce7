namespace SpikingNeuronNetwork.Lib.Training
{
    /// <summary>
    /// Holds the partial derivatives of one neuron's output spike time with respect to an input
    /// spike time and a weight.
    /// </summary>
    public class NeuronDerivativeParameters
    {
        private double output_spike_time_to_input_spike_time_derivative;

        private double output_spike_time_to_weight_derivative;

        public double OutputSpikeTimeToInputSpikeTimeDerivative {
            get { return output_spike_time_to_input_spike_time_derivative; }
            set { this.output_spike_time_to_input_spike_time_derivative = value; }
        }


        public double OutputSpikeTimeToWeightDerivative {
            get { return output_spike_time_to_weight_derivative; }
            set { this.output_spike_time_to_weight_derivative = value; }
        }
    }
}
