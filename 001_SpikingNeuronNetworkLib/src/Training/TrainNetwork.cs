/*
 * Trains the weights of a layered spiking network by back-propagating spike-time error.
 * StartTraining runs every spike set through TrainingStats.CurrentNetwork and turns the firing
 * histories into per-neuron error-to-spike-time derivatives and per-synapse spike-time-to-weight
 * derivatives through CalculateErrorDerivative and its helper. The configured ITrainingAlgorithm
 * applies them after each spike set (online) or once per epoch from averaged values (batch).
 * TrainingStats is the shared state holding network, settings, epoch count and per-epoch records,
 * and training ends when epoch error drops below the threshold or the epoch limit is reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SpikingNeuronNetwork.Lib.Interfaces;

namespace SpikingNeuronNetwork.Lib.Training
{
    /// <summary>
    /// Class That Trains a Network With Respect to the SpikePrecision
    /// </summary>
    public class TrainNetwork
    {
        /// <summary>
        /// Train Network
        /// </summary>
        public TrainNetwork(TrainingStats trainingStats)
        {
            // Uses the given stats as they are, without ResetTraining; StartTraining resets only
            // if CurrentNetwork is still null.
            TrainingStats = trainingStats;
        }

        /// <summary>
        /// Constructor for Train Network
        /// </summary>
        /// <param name="spikingNeuronNetwork">Spiking Neuron Network To Be Trained</param>
        /// <param name="trainingSet">Training Set</param>
        /// <param name="learningRate">Learning Rate</param>
        /// <param name="maximumErrorAfterTraining">Maximum Error After Training</param>
        /// <param name="maximumNumberOfTrainingEpochs">Maximum Number of Training Epocs</param>
        /// <param name="errorCalculator">Error Calculator</param>
        /// <param name="trainingAlgorithm">Training Algorithm</param>
        /// <param name="trainingMethod">Training Method</param>
        public TrainNetwork(SpikingNeuronNetwork spikingNeuronNetwork, List<SpikeSet> trainingSet, double learningRate, double maximumErrorAfterTraining, double maximumNumberOfTrainingEpochs, ISpikingError errorCalculator, ITrainingAlgorithm trainingAlgorithm, TrainingMethod trainingMethod)
        {
            // MomentumLearningRate is not set here, so it keeps its default of 0 and momentum
            // training adds no momentum term.
            TrainingStats = new TrainingStats
            {
                OriginalNetwork = spikingNeuronNetwork,
                TrainingSet = trainingSet,
                LearningRate = learningRate,
                MaximumErrorAfterTraining = maximumErrorAfterTraining,
                MaximumNumberOfTrainingEpochs = maximumNumberOfTrainingEpochs,
                ErrorCalculator = errorCalculator,
                TrainingMethod = trainingMethod,
                TrainingAlgorithm = trainingAlgorithm
            };

            // Makes CurrentNetwork a clone of OriginalNetwork and zeroes the epoch count and
            // per-epoch stats; all later weight updates go to CurrentNetwork.
            TrainingStats.ResetTraining();
        }

        public TrainingStats TrainingStats { get; set; }

        /// <summary>
        /// Calculate Error/Output Derivatives, where each set of firing sequences can correspond to
        /// a different network
        /// </summary>
        public ErrorDerivativeParameters CalculateErrorDerivative(Dictionary<int, NeuronFiringHistory> neuronFiringHistories, List<Spike> desiredOutputSpikeTimes)
        {
            //Output Neuron Calculations
            Dictionary<Synapse, NeuronDerivativeParameters> neuronDerivativeParameters = new Dictionary<Synapse, NeuronDerivativeParameters>();
            // Merges the per-synapse derivatives from every firing history into one dictionary;
            // ToDictionary throws ArgumentException if two histories report the same synapse.
            foreach (NeuronFiringHistory neuronFiringHistory in neuronFiringHistories.Values)
                neuronDerivativeParameters = neuronDerivativeParameters.Concat(TrainingStats.CurrentNetwork.CalculateOutputSpikeTimeDerivatives(neuronFiringHistory)).ToDictionary(x => x.Key, x => x.Value);

            // The shared error calculator is switched to event-driven mode before the helper asks
            // it for spike-time derivatives, and it stays in that mode for later GetError calls.
            TrainingStats.ErrorCalculator.SimulationMethod = SimulationMethod.EventDriven;
            return CalculateErrorDerivativeHelper(neuronFiringHistories, desiredOutputSpikeTimes, neuronDerivativeParameters);
        }

        public ErrorDerivativeParameters CalculateErrorDerivativeNumerical(
            Dictionary<int, NeuronFiringHistory> neuronFiringHistories, List<Spike> desiredOutputSpikeTimes)
        {
            //Output Neuron Calculations
            Dictionary<Synapse, NeuronDerivativeParameters> neuronDerivativeParameters = new Dictionary<Synapse, NeuronDerivativeParameters>();
            foreach (NeuronFiringHistory neuronFiringHistory in neuronFiringHistories.Values)
                neuronDerivativeParameters = neuronDerivativeParameters.Concat(TrainingStats.CurrentNetwork.CalculateOutputSpikeTimeDerivativesNumerical(neuronFiringHistory)).ToDictionary(x => x.Key, x => x.Value);

            // Leaves the shared error calculator in Numerical mode for the helper and for any
            // later calls.
            TrainingStats.ErrorCalculator.SimulationMethod = SimulationMethod.Numerical;
            return CalculateErrorDerivativeHelper(neuronFiringHistories, desiredOutputSpikeTimes, neuronDerivativeParameters);
        }

        /// <summary>
        /// Start Training Weights of Network
        /// </summary>
        /// <returns>True=Network is Trained, False=Network is Not Trained</returns>
        public bool StartTraining()
        {
            // Stats built with the first constructor may have no network yet; ResetTraining then
            // clones OriginalNetwork, which must be set.
            if (TrainingStats.CurrentNetwork == null)
            {
                TrainingStats.ResetTraining();
            }

            // Back-propagation walks layers, so an unlayered network is refused without running or
            // counting any epoch.
            if (!TrainingStats.CurrentNetwork.IsLayered)
            {
                return false;
            }

            // Kept across epochs so batch momentum can use the previous epoch's averaged
            // derivatives; it is null during the first epoch.
            ErrorDerivativeParametersBatch errorDerivativeParametersBatchPrev = null;
            int epoch;
            // Runs at most MaximumNumberOfTrainingEpochs epochs, counting from 1.
            for (epoch = 1; epoch <= TrainingStats.MaximumNumberOfTrainingEpochs; ++epoch)
            {
                Console.WriteLine("Epoch: " + epoch);
                int trainSpikeSetIndex = 0;
                double error = 0;
                List<int> nonFiringNeuronIndices = new List<int>();

                ErrorDerivativeParametersBatch errorDerivativeParametersBatchCurrent = null;
                // Declared inside the epoch loop, so online momentum starts with no previous
                // derivatives at the first spike set of every epoch.
                ErrorDerivativeParameters errorDerivativeParametersPrev = null;
                foreach (SpikeSet spikeSet in TrainingStats.TrainingSet)
                {
                    // Each spike set starts from a reset network state so firing histories don't
                    // carry over between samples.
                    TrainingStats.CurrentNetwork.ResetNetwork();
                    Dictionary<int, NeuronFiringHistory> neuronFiringHistories = TrainingStats.CurrentNetwork.RunSpikingNeuronNetwork(spikeSet.InputSpikes);

                    nonFiringNeuronIndices.AddRange(NeuronFiringHistory.GetNonFiringNeuronIndices(neuronFiringHistories));

                    // StartTraining always uses the event-driven derivative path, not
                    // CalculateErrorDerivativeNumerical.
                    ErrorDerivativeParameters errorDerivativeParameters = CalculateErrorDerivative(neuronFiringHistories, spikeSet.OutputSpikes);

                    // Get Error For Unfiltered First Output Neuron Spike - Only Works for Single Output Neuron Super Timing
                    foreach (int outputNeuronIndex in TrainingStats.CurrentNetwork.GetOutputLayerNeuronIndices())
                    {
                        // Sums error per output neuron, matching desired spikes by neuron index;
                        // it is measured before this sample's weight update, so in online mode
                        // each term reflects the weights at that point in the epoch.
                        error += TrainingStats.ErrorCalculator.GetError(spikeSet.OutputSpikes.Where(x => x.NeuronIndex == outputNeuronIndex).ToList(), neuronFiringHistories[outputNeuronIndex].OutputSpikes);
                    }

                    //Update Weights
                    if (TrainingStats.TrainingMethod == TrainingMethod.Online)
                    {
                        // Online: weights change immediately, so the next spike set in this epoch
                        // already runs on the updated network.
                        TrainingStats.TrainingAlgorithm.UpdateWeights(TrainingStats, errorDerivativeParameters, errorDerivativeParametersPrev);
                    }
                    else
                    {
                        if (errorDerivativeParameters != null)
                        {
                            // The first sample's derivatives seed the batch with a count of 1 per
                            // synapse; later samples add to the sum and count, and the batch
                            // reports their mean.
                            if (errorDerivativeParametersBatchCurrent == null)
                            {
                                //Create Network Error Derivatives Parameters
                                errorDerivativeParametersBatchCurrent =
                                    new ErrorDerivativeParametersBatch(errorDerivativeParameters);
                            }
                            else
                            {
                                //Append Error Derivatives
                                foreach (Synapse synapse in errorDerivativeParameters.GetSynapses())
                                {
                                    errorDerivativeParametersBatchCurrent.AddErrorDerivative(synapse, errorDerivativeParameters.GetErrorDerivative(synapse));
                                }
                            }
                        }
                    }

                    errorDerivativeParametersPrev = errorDerivativeParameters;
                    ++trainSpikeSetIndex;
                }

                if (TrainingStats.TrainingMethod == TrainingMethod.Batch)
                {
                    // Batch: one update per epoch from derivatives averaged over all spike sets,
                    // e.g. derivatives 2 and 4 for one synapse give 3.
                    TrainingStats.TrainingAlgorithm.UpdateWeights(TrainingStats, errorDerivativeParametersBatchCurrent, errorDerivativeParametersBatchPrev);
                    errorDerivativeParametersBatchPrev = errorDerivativeParametersBatchCurrent;
                }

                nonFiringNeuronIndices = nonFiringNeuronIndices.Distinct().OrderBy(x => x).ToList();
                // Keys continue from earlier StartTraining calls: with NumEpochs 10, epoch 3 is
                // stored under 13.
                TrainingStats.PerEpochStats.Add(TrainingStats.NumEpochs + epoch, new TrainingStatsPerEpoch(error, nonFiringNeuronIndices));

                Console.WriteLine("\tError on training set " + trainSpikeSetIndex + ": " + error);
                // Stops at the first epoch whose summed error is strictly below the threshold; an
                // error exactly equal to it keeps training.
                if (error < TrainingStats.MaximumErrorAfterTraining)
                {
                    // Here epoch counts the epochs run including this one, e.g. stopping in epoch
                    // 4 adds 4.
                    TrainingStats.NumEpochs += epoch;
                    return true;
                }
            }

            // After a full loop epoch is one past the last epoch that ran.
            TrainingStats.NumEpochs += epoch - 1;
            return false;
        }

        /// <summary>
        /// Helper Function for CalculateErrorDerivative
        /// </summary>
        private ErrorDerivativeParameters CalculateErrorDerivativeHelper(IReadOnlyDictionary<int, NeuronFiringHistory> neuronFiringHistories,
            List<Spike> desiredOutputSpikeTimes, IReadOnlyDictionary<Synapse, NeuronDerivativeParameters> neuronDerivativeParameters)
        {
            ErrorDerivativeParameters errorDerivativeParameters = new ErrorDerivativeParameters();

            //Initialize Error Derivative With Respect to Last Layer Winning Neurons
            foreach (int outputNeuronIndex in TrainingStats.CurrentNetwork.GetOutputLayerNeuronIndices())
            {
                //Check For MISO Networks - No Implementation Yet
                if (desiredOutputSpikeTimes.Where(x => x.NeuronIndex == outputNeuronIndex).Count() > 1)
                {
                    // Each output neuron may have at most one desired spike; more than one throws.
                    throw new ArgumentException("MIMO Training Not Implemented");
                }

                // Every output neuron needs both an actual and a desired spike, so a silent output
                // neuron stops the derivative calculation with an exception.
                if (!(neuronFiringHistories[outputNeuronIndex].OutputSpikes.Count > 0 &&
                      desiredOutputSpikeTimes.Where(x => x.NeuronIndex == outputNeuronIndex).Count() > 0))
                {
                    throw new ArgumentException("Actual or Desired Output Spike Times are Missing");
                }

                // Only the first value of the calculator's derivative list is kept, as this output
                // neuron's error derivative.
                errorDerivativeParameters.ErrorToOutputSpikeTimeDerivatives.Add(outputNeuronIndex, TrainingStats.ErrorCalculator.GetErrorToOutputSpikeTimeDerivative(
                    desiredOutputSpikeTimes.Where(x => x.NeuronIndex == outputNeuronIndex).ToList(),
                    neuronFiringHistories[outputNeuronIndex].OutputSpikes).First());

                // For the output layer only input synapses that have derivative parameters are
                // kept, whereas hidden layers below look theirs up directly.
                foreach (Synapse synapse in TrainingStats.CurrentNetwork.GetNeuronsInputSynapses(outputNeuronIndex).Where(neuronDerivativeParameters.ContainsKey))
                {
                    errorDerivativeParameters.OutputSpikeTimeToWeightDerivatives.Add(synapse, neuronDerivativeParameters[synapse].OutputSpikeTimeToWeightDerivative);

                }
            }

            //Back-Propagate Errors
            foreach (int layer in Enumerable.Range(0, TrainingStats.CurrentNetwork.NumNeuronsPerLayer.Count - 1).Reverse())
            {
                // Walks hidden layers from the one before the output layer down to 0, e.g. four
                // layers give 2, 1, 0, so every downstream neuron's error derivative exists before
                // it is read.
                foreach (int neuronIndex in TrainingStats.CurrentNetwork.GetNeuronIndicesByLayer(layer))
                {
                    List<Synapse> outputSynapses = TrainingStats.CurrentNetwork.GetNeuronsOutputSynapses(neuronIndex);
                    // Add throws if the neuron index is already present, so each neuron may appear
                    // in only one layer.
                    errorDerivativeParameters.ErrorToOutputSpikeTimeDerivatives.Add(neuronIndex, 0);
                    foreach (Synapse outputSynapse in outputSynapses)
                    {
                        // Chain rule: the neuron's error derivative sums, over its outgoing
                        // synapses, the target neuron's error derivative times that synapse's
                        // output-to-input spike-time derivative, e.g. 0.5×2 + (−1)×0.3 = 0.7.
                        errorDerivativeParameters.ErrorToOutputSpikeTimeDerivatives[neuronIndex] += errorDerivativeParameters.ErrorToOutputSpikeTimeDerivatives[outputSynapse.OutputNeuronIndex] * neuronDerivativeParameters[outputSynapse].OutputSpikeTimeToInputSpikeTimeDerivative;
                    }

                    foreach (Synapse synapse in TrainingStats.CurrentNetwork.GetNeuronsInputSynapses(neuronIndex))
                    {
                        // Every input synapse of a hidden neuron must have derivative parameters
                        // and appear only once, or the lookup or Add throws.
                        errorDerivativeParameters.OutputSpikeTimeToWeightDerivatives.Add(synapse, neuronDerivativeParameters[synapse].OutputSpikeTimeToWeightDerivative);
                    }
                }
            }


            return errorDerivativeParameters;
        }
    }
}
