/*
 * Gradient descent with a momentum term: each weight moves against its current derivative times
 * LearningRate and also against the previous step's derivative times MomentumLearningRate.
 */
using SpikingNeuronNetwork.Lib.Interfaces;

namespace SpikingNeuronNetwork.Lib.Training
{
    public class SteepestDescentWithMomentumTraining : ITrainingAlgorithm
    {
        public void UpdateWeights(TrainingStats trainingStats, IErrorDerivativeParameters errorDerivativeParameters, IErrorDerivativeParameters previousErrorDerivativeParameters)
        {
            foreach (Synapse synapse in errorDerivativeParameters.GetSynapses())
            {
                // With no previous derivatives the momentum term is 0; otherwise, for example,
                // weight 1, rate 0.1, derivative 2, momentum 0.5 and previous 4 give 1 − 0.2 − 2 =
                // −1.2.
                trainingStats.CurrentNetwork.SetSynapticWeight(
                    synapse,
                    trainingStats.CurrentNetwork.GetSynapticWeight(synapse) -
                    trainingStats.LearningRate*errorDerivativeParameters.GetErrorDerivative(synapse) -
                    trainingStats.MomentumLearningRate *
                    ((previousErrorDerivativeParameters == null) ? 0 : previousErrorDerivativeParameters.GetErrorDerivative(synapse)));
            }
        }
    }
}
