using System.Collections.Generic;
using SpikingNeuronNetwork.Lib.Interfaces;

namespace SpikingNeuronNetwork.Lib.Training
{
    /// <summary>
    /// Configuration and running state of one training session.
    /// </summary>
    public class TrainingStats
    {
        /// <summary>
        /// Current id of the network
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Original Network Being Trained
        /// </summary>
        public SpikingNeuronNetwork OriginalNetwork { get; set; }

        /// <summary>
        /// Training Method (Online or Batch)
        /// </summary>
        public TrainingMethod TrainingMethod { get; set; }

        /// <summary>
        /// Training Algorithm (SteepestDescent, RProp, or QuickProp)
        /// </summary>
        public ITrainingAlgorithm TrainingAlgorithm { get; set; }

        /// <summary>
        /// Learning Rate
        /// </summary>
        public double LearningRate { get; set; }

        /// <summary>
        /// Momentum Learning Rate
        /// </summary>
        public double MomentumLearningRate { get; set; }

        /// <summary>
        /// Training Error
        /// </summary>
        public double MaximumErrorAfterTraining { get; set; }

        /// <summary>
        /// Maximum Number of Training Epochs
        /// </summary>
        public double MaximumNumberOfTrainingEpochs { get; set; }

        /// <summary>
        /// Training Set
        /// </summary>
        public List<SpikeSet> TrainingSet { get; set; }

        /// <summary>
        /// Error Calculator
        /// </summary>
        public ISpikingError ErrorCalculator { get; set; }

        /// <summary>
        /// Epochs completed over all StartTraining calls; it offsets the keys in PerEpochStats.
        /// </summary>
        public int NumEpochs { get; set; }

        /// <summary>
        /// Training Stats Per Epoch
        /// </summary>
        public Dictionary<int, TrainingStatsPerEpoch> PerEpochStats { get; set; }

        /// <summary>
        /// Current Network being Trained
        /// </summary>
        public SpikingNeuronNetwork CurrentNetwork { get; set; }

        /// <summary>
        /// Reset Training
        /// </summary>
        public void ResetTraining()
        {
            // Training always works on a clone, so OriginalNetwork keeps its weights and training
            // can restart from it.
            CurrentNetwork = OriginalNetwork.Clone();
            NumEpochs = 0;
            PerEpochStats = new Dictionary<int, TrainingStatsPerEpoch>();
        }
    }
}
