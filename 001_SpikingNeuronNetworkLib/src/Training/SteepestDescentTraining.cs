/*
 * Applies plain gradient descent: each synapse reported by the derivative parameters moves against
 * its error derivative, scaled by the learning rate, and the previous derivatives are ignored.
 */
using SpikingNeuronNetwork.Lib.Interfaces;

namespace SpikingNeuronNetwork.Lib.Training
{
    public class SteepestDescentTraining : ITrainingAlgorithm
    {
        public void UpdateWeights(TrainingStats trainingStats, IErrorDerivativeParameters errorDerivativeParameters, IErrorDerivativeParameters previousErrorDerivativeParameters)
        {
            foreach (Synapse synapse in errorDerivativeParameters.GetSynapses())
            {
                // For example, weight 0.5, rate 0.1 and derivative 2 give 0.3.
                trainingStats.CurrentNetwork.SetSynapticWeight(synapse, trainingStats.CurrentNetwork.GetSynapticWeight(synapse) - trainingStats.LearningRate * errorDerivativeParameters.GetErrorDerivative(synapse));
            }
        }
    }
}
