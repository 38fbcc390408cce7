/*
 * Updates network weights from current error derivatives, optionally using the previous step's
 * derivatives as momentum.
 */
using SpikingNeuronNetwork.Lib.Training;

namespace SpikingNeuronNetwork.Lib.Interfaces
{
    public interface ITrainingAlgorithm
    {
        void UpdateWeights(TrainingStats trainingStats, IErrorDerivativeParameters errorDerivativeParameters, IErrorDerivativeParameters previousErrorDerivativeParameters);
    }
}
