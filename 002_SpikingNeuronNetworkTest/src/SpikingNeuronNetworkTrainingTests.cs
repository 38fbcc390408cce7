/*
 * Training tests for theta-neuron networks, all built with "Io" 0.001 and event-driven simulation.
 * TrainNetwork is driven by sum-of-squared spiking error with steepest descent, in batch, online
 * and momentum forms. After StartTraining reports success, ValidateEachPatternResponse reruns
 * every pattern from a reset network. Each output neuron must then reach an error below 0.1
 * against its target train. Other tests check that a non-layered network is refused and that the
 * epoch cap stops training and records per-epoch stats. Further tests check that analytical
 * derivatives agree with numerical ones. GetSimpleSpikeSet supplies the two shared patterns, with
 * targets addressed to whichever output index the caller passes.
 */
namespace SpikingNeuronNetwork.Test
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Microsoft.VisualStudio.TestTools.UnitTesting;

    using SpikingNeuronNetwork.Lib;
    using SpikingNeuronNetwork.Lib.NeuronModels;
    using SpikingNeuronNetwork.Lib.Training;

    [TestClass]
    public class SpikingNeuronNetworkTrainingTests
    {
        [TestMethod]
        public void ThetaNeuronNetworkAttemptTrainNonLayeredNetwork()
        {
            Lib.SpikingNeuronNetwork thetaNeuronNetwork =
                new Lib.SpikingNeuronNetwork(
                    3,
                    3,
                    typeof(ThetaNeuron),
                    0.01,
                    new Dictionary<string, string>
                    {
                        { "Io", "0.001" },
                        { "Method", "EventDriven" }
                    });

            // Three inputs and three neurons give neurons 3-5; targets are addressed to index 4.
            List<SpikeSet> trainingPatterns = GetSimpleSpikeSet(3 + 1);
            // The positional arguments are learning rate, maximum error after training and maximum
            // epochs, in the same order as the named TrainingStats form used further down.
            var trainingAlgorithm =
                new TrainNetwork(
                    thetaNeuronNetwork,
                    trainingPatterns,
                    1e-5,
                    0.01,
                    10000,
                    new SumOfSquaredSpikingError(),
                    new SteepestDescentTraining(),
                    TrainingMethod.Batch);

            // Training a network built from a plain neuron count, not layer counts, returns false.
            Assert.IsFalse(trainingAlgorithm.StartTraining());
        }

        [TestMethod]
        public void ThetaNeuronNetworkSimpleTrainBatch()
        {
            Lib.SpikingNeuronNetwork thetaNeuronNetwork =
                new Lib.SpikingNeuronNetwork(
                    3,
                    1,
                    typeof(ThetaNeuron),
                    0.01,
                    new Dictionary<string, string>
                    {
                        { "Io", "0.001" },
                        { "Method", "EventDriven" }
                    });

            // With three inputs, the single neuron sits at index 3, which is both the only neuron
            // and the output.
            List<SpikeSet> trainingPatterns = GetSimpleSpikeSet(3);
            var trainingAlgorithm =
                new TrainNetwork(
                    thetaNeuronNetwork,
                    trainingPatterns,
                    1e-5,
                    0.01,
                    10000,
                    new SumOfSquaredSpikingError(),
                    new SteepestDescentTraining(),
                    TrainingMethod.Batch);

            Assert.IsTrue(trainingAlgorithm.StartTraining());
            ValidateEachPatternResponse(trainingPatterns, thetaNeuronNetwork);
        }

        [TestMethod]
        public void ThetaNeuronNetworkLayeredTrainBatch()
        {
            // Layers of 3 and 1 neurons after three inputs give hidden neurons 3-5 and output
            // neuron 6, which is 3 + 4 - 1 below.
            List<int> netLayers = new List<int> { 3, 1 };
            Lib.SpikingNeuronNetwork thetaNeuronNetwork =
                new Lib.SpikingNeuronNetwork(
                    3,
                    netLayers,
                    typeof(ThetaNeuron),
                    0.001,
                    new Dictionary<string, string>
                    {
                        { "Io", "0.001" },
                        { "Method", "EventDriven" }
                    });

            List<SpikeSet> trainingPatterns = GetSimpleSpikeSet(3 + netLayers.Sum() - 1); // index of last neuron
            var trainingAlgorithm =
                new TrainNetwork(
                    thetaNeuronNetwork,
                    trainingPatterns,
                    1e-5,
                    0.01,
                    10000,
                    new SumOfSquaredSpikingError(),
                    new SteepestDescentTraining(),
                    TrainingMethod.Batch);

            Assert.IsTrue(trainingAlgorithm.StartTraining());
            ValidateEachPatternResponse(trainingPatterns, thetaNeuronNetwork);
        }

        [TestMethod]
        public void ThetaNeuronNetworkTwoOutputNeuronsTrainBatch()
        {
            int numberOfInputs = 3;

            // A single layer of two neurons makes both neurons 3 and 4 outputs, so each gets its
            // own targets from GetTwoOutputNeuronSpikeSet.
            List<int> netLayers = new List<int>();
            netLayers.Add(2);

            Lib.SpikingNeuronNetwork thetaNeuronNetwork =
                new Lib.SpikingNeuronNetwork(
                    numberOfInputs,
                    netLayers,
                    typeof(ThetaNeuron),
                    0.01,
                    new Dictionary<string, string>
                    {
                        { "Io", "0.001" },
                        { "Method", "EventDriven" }
                    });

            List<SpikeSet> trainingPatterns = GetTwoOutputNeuronSpikeSet();
            var trainingAlgorithm =
                new TrainNetwork(
                    thetaNeuronNetwork,
                    trainingPatterns,
                    1e-5,
                    0.01,
                    10000,
                    new SumOfSquaredSpikingError(),
                    new SteepestDescentTraining(),
                    TrainingMethod.Batch);

            Assert.IsTrue(trainingAlgorithm.StartTraining());
            ValidateEachPatternResponse(trainingPatterns, thetaNeuronNetwork);
        }

        [TestMethod]
        public void ThetaNeuronNetworkSimpleTrainOnline()
        {
            Lib.SpikingNeuronNetwork thetaNeuronNetwork =
                new Lib.SpikingNeuronNetwork(
                    3,
                    1,
                    typeof(ThetaNeuron),
                    0.01,
                    new Dictionary<string, string>
                    {
                        { "Io", "0.001" },
                        { "Method", "EventDriven" }
                    });

            List<SpikeSet> trainingPatterns = GetSimpleSpikeSet(3);
            var trainingAlgorithm =
                new TrainNetwork(
                    thetaNeuronNetwork,
                    trainingPatterns,
                    1e-5,
                    0.01,
                    10000,
                    new SumOfSquaredSpikingError(),
                    new SteepestDescentTraining(),
                    TrainingMethod.Online);

            Assert.IsTrue(trainingAlgorithm.StartTraining());
            ValidateEachPatternResponse(trainingPatterns, thetaNeuronNetwork);
        }

        [TestMethod]
        public void ThetaNeuronNetworkLayeredTrainOnline()
        {
            List<int> netLayers = new List<int> { 3, 1 };

            Lib.SpikingNeuronNetwork thetaNeuronNetwork =
                new Lib.SpikingNeuronNetwork(
                    3,
                    netLayers,
                    typeof(ThetaNeuron),
                    0.0001,
                    new Dictionary<string, string>
                    {
                        { "Io", "0.001" },
                        { "Method", "EventDriven" }
                    });

            // This online layered case uses a smaller initial weight and a cap of 40000 epochs
            // instead of 10000.
            List<SpikeSet> trainingPatterns = GetSimpleSpikeSet(3 + netLayers.Sum() - 1);
            var trainingAlgorithm =
                new TrainNetwork(
                    thetaNeuronNetwork,
                    trainingPatterns,
                    1e-5,
                    0.01,
                    40000,
                    new SumOfSquaredSpikingError(),
                    new SteepestDescentTraining(),
                    TrainingMethod.Online);

            Assert.IsTrue(trainingAlgorithm.StartTraining());
            ValidateEachPatternResponse(trainingPatterns, thetaNeuronNetwork);
        }

        [TestMethod]
        public void ThetaNeuronNetworkSimpleTrainBatchWithMomentum()
        {
            Lib.SpikingNeuronNetwork thetaNeuronNetwork =
                new Lib.SpikingNeuronNetwork(
                    3,
                    1,
                    typeof(ThetaNeuron),
                    0.01,
                    new Dictionary<string, string>
                    {
                        { "Io", "0.001" },
                        { "Method", "EventDriven" }
                    });

            List<SpikeSet> trainingPatterns = GetSimpleSpikeSet(3);
            // The named form additionally sets MomentumLearningRate, which the positional
            // constructor used elsewhere does not take.
            var trainingAlgorithm =
                new TrainNetwork(
                    new TrainingStats
                    {
                        OriginalNetwork = thetaNeuronNetwork,
                        TrainingSet = trainingPatterns,
                        LearningRate = 1e-5,
                        MomentumLearningRate = 2e-6,
                        MaximumErrorAfterTraining = 0.01,
                        MaximumNumberOfTrainingEpochs = 10000,
                        ErrorCalculator = new SumOfSquaredSpikingError(),
                        TrainingAlgorithm = new SteepestDescentWithMomentumTraining(),
                        TrainingMethod = TrainingMethod.Batch
                    });

            Assert.IsTrue(trainingAlgorithm.StartTraining());
            ValidateEachPatternResponse(trainingPatterns, thetaNeuronNetwork);
        }

        [TestMethod]
        public void ThetaNeuronNetworkTrainStopsAfterMaximumEpochs()
        {
            Lib.SpikingNeuronNetwork thetaNeuronNetwork =
                new Lib.SpikingNeuronNetwork(
                    3,
                    1,
                    typeof(ThetaNeuron),
                    0.01,
                    new Dictionary<string, string>
                    {
                        { "Io", "0.001" },
                        { "Method", "EventDriven" }
                    });

            // An error of 1e-9 is out of reach in four epochs, so all four run and are counted.
            var trainingAlgorithm =
                new TrainNetwork(
                    thetaNeuronNetwork,
                    GetSimpleSpikeSet(3),
                    1e-5,
                    1e-9,
                    4,
                    new SumOfSquaredSpikingError(),
                    new SteepestDescentTraining(),
                    TrainingMethod.Batch);

            Assert.IsFalse(trainingAlgorithm.StartTraining());
            // Epochs are counted from 1, so four epochs leave NumEpochs 4 and per-epoch entries
            // keyed 1 to 4 in order.
            Assert.AreEqual(4, trainingAlgorithm.TrainingStats.NumEpochs);
            CollectionAssert.AreEqual(new[] { 1, 2, 3, 4 }, trainingAlgorithm.TrainingStats.PerEpochStats.Keys.ToList());
        }

        [TestMethod]
        public void ThetaNeuronNetworkCheckErrorGradient()
        {
            Lib.SpikingNeuronNetwork thetaNeuronNetwork =
                new Lib.SpikingNeuronNetwork(
                    3,
                    1,
                    typeof(ThetaNeuron),
                    0.01,
                    new Dictionary<string, string>
                    {
                        { "Io", "0.001" },
                        { "Method", "EventDriven" }
                    });

            List<SpikeSet> trainingPatterns = GetSimpleSpikeSet(3);
            var trainingAlgorithm =
                new TrainNetwork(
                    thetaNeuronNetwork,
                    trainingPatterns,
                    1e-5,
                    0.01,
                    10000,
                    new SumOfSquaredSpikingError(),
                    new SteepestDescentTraining(),
                    TrainingMethod.Batch);

            Dictionary<int, NeuronFiringHistory> networkState;
            List<double> derivativesAtSpikeTimes, derivativesAtSpikeTimesNumerical;
            ErrorDerivativeParameters analyticalError, numericalError;

            foreach (SpikeSet pattern in trainingPatterns)
            {
                // Each pattern is run from a reset network so spikes and state from the previous
                // pattern do not carry over.
                thetaNeuronNetwork.ResetNetwork();
                networkState = thetaNeuronNetwork.RunSpikingNeuronNetwork(pattern.InputSpikes);

                // Assert the error to post-spike derivatives are accurate
                derivativesAtSpikeTimes = thetaNeuronNetwork.CalculatePostSpikeDerivatives(networkState[3]);
                derivativesAtSpikeTimesNumerical = thetaNeuronNetwork.CalculatePostSpikeDerivativeNumerical(networkState[3]);
                Assert.AreEqual(derivativesAtSpikeTimes.Count, derivativesAtSpikeTimesNumerical.Count);

                for (int i = 0; i < derivativesAtSpikeTimes.Count; i++)
                {
                    // The analytical and numerical post-spike derivatives must agree element by
                    // element within TestHelper.Epsilon.
                    Assert.IsTrue(Math.Abs(derivativesAtSpikeTimes[i] - derivativesAtSpikeTimesNumerical[i]) < TestHelper.Epsilon);
                }

                // Asert the analytical error derivative matches the numerical error derivative
                analyticalError = trainingAlgorithm.CalculateErrorDerivative(networkState, pattern.OutputSpikes);
                numericalError = trainingAlgorithm.CalculateErrorDerivativeNumerical(networkState, pattern.OutputSpikes);

                // Both derivative sets must cover the same number of synapses before their values
                // are compared pairwise.
                Assert.AreEqual(analyticalError.GetSynapses().Count, numericalError.GetSynapses().Count);
                foreach (Synapse synapse in analyticalError.GetSynapses())
                {
                    // The squared difference is compared with Epsilon, so the difference itself
                    // may be as large as the square root of Epsilon.
                    Assert.IsTrue(Math.Pow(Math.Abs(analyticalError.GetErrorDerivative(synapse) - numericalError.GetErrorDerivative(synapse)), 2) < TestHelper.Epsilon);
                }
            }
        }

        [TestMethod]
        public void ThetaNeuronNetworkOneInputOutputSpikeTimeDerivatives()
        {
            // A history with a single input takes the closed-form derivatives, which must agree
            // with the numerical ones.
            Lib.SpikingNeuronNetwork thetaNeuronNetwork =
                new Lib.SpikingNeuronNetwork(
                    1,
                    1,
                    typeof(ThetaNeuron),
                    0.01,
                    new Dictionary<string, string>
                    {
                        { "Io", "0.001" },
                        { "Method", "EventDriven" }
                    });

            // Index 1 is the neuron after the single input.
            NeuronFiringHistory firingHistory = thetaNeuronNetwork.RunSpikingNeuronNetwork(new List<Spike> { new Spike { Time = 1.0, NeuronIndex = 0 } })[1];
            // Single() fails the test unless the network returns exactly one derivative entry for
            // this history.
            NeuronDerivativeParameters analytical = thetaNeuronNetwork.CalculateOutputSpikeTimeDerivatives(firingHistory).Values.Single();
            NeuronDerivativeParameters numerical = thetaNeuronNetwork.CalculateOutputSpikeTimeDerivativesNumerical(firingHistory).Values.Single();

            // Closed-form and numerical derivatives need only agree within 1e-3.
            Assert.AreEqual(numerical.OutputSpikeTimeToInputSpikeTimeDerivative, analytical.OutputSpikeTimeToInputSpikeTimeDerivative, 1e-3);
            Assert.AreEqual(numerical.OutputSpikeTimeToWeightDerivative, analytical.OutputSpikeTimeToWeightDerivative, 1e-3);

            // An input after the output spike leaves the derivatives of that spike unchanged.
            thetaNeuronNetwork.ResetNetwork();
            // The second input at 60.0 comes after the output spike; the tighter 1e-6 tolerance
            // below requires the first spike's derivatives to be unaffected.
            firingHistory = thetaNeuronNetwork.RunSpikingNeuronNetwork(new List<Spike> { new Spike { Time = 1.0, NeuronIndex = 0 }, new Spike { Time = 60.0, NeuronIndex = 0 } })[1];
            NeuronDerivativeParameters withLateInput = thetaNeuronNetwork.CalculateOutputSpikeTimeDerivatives(firingHistory).Values.Single();
            Assert.AreEqual(analytical.OutputSpikeTimeToInputSpikeTimeDerivative, withLateInput.OutputSpikeTimeToInputSpikeTimeDerivative, 1e-6);
            Assert.AreEqual(analytical.OutputSpikeTimeToWeightDerivative, withLateInput.OutputSpikeTimeToWeightDerivative, 1e-6);
        }

        /// <summary>
        /// Validate the network response equals an input's desired spike train
        /// </summary>
        /// <param name="trainingPatterns"> The collection of spike set patterns to run through the network</param>
        /// <param name="thetaNeuronNetwork"> The network used in training</param>
        private static void ValidateEachPatternResponse(IEnumerable<SpikeSet> trainingPatterns, Lib.SpikingNeuronNetwork thetaNeuronNetwork)
        {
            // The desired train for each output neuron is taken from the pattern's output spikes
            // by neuron index. An output neuron with no target is compared against an empty list.
            foreach (SpikeSet pattern in trainingPatterns)
            {
                // Resetting before each pattern makes every response independent of the order
                // patterns are checked in.
                thetaNeuronNetwork.ResetNetwork();
                Dictionary<int, NeuronFiringHistory> networkState = thetaNeuronNetwork.RunSpikingNeuronNetwork(pattern.InputSpikes.ToList());
                foreach (int outputNeuronIndex in thetaNeuronNetwork.GetOutputLayerNeuronIndices())
                {
                    List<Spike> desiredSpiketrain = pattern.OutputSpikes.Where(x => x.NeuronIndex == outputNeuronIndex).ToList();
                    var sumOfSquareError = new SumOfSquaredSpikingError();
                    double outputError = sumOfSquareError.GetError(desiredSpiketrain, networkState[outputNeuronIndex].OutputSpikes);

                    Assert.IsTrue(outputError < 0.1);
                }
            }
        }

        /// <summary>
        /// Neuron 3 keeps the targets from GetSimpleSpikeSet: 15 for pattern 0 and 7 for pattern 1.
        /// Neuron 4 gets the reverse, 7 and 15, so the two outputs must learn opposite timings.
        /// </summary>
        private static List<SpikeSet> GetTwoOutputNeuronSpikeSet()
        {
            List<SpikeSet> pattern = GetSimpleSpikeSet(3);
            pattern[0].OutputSpikes.Add(new Spike { Time = 7.0, NeuronIndex = 4 });
            pattern[1].OutputSpikes.Add(new Spike { Time = 15.0, NeuronIndex = 4 });

            return pattern;
        }

        /// <summary>
        /// Pattern 0 fires inputs 1, 0 and 2 at 1, 2.0 and 2.1 and targets an output spike at 15.
        /// Pattern 1 drops input 1, fires input 0 earlier at 1.0, and targets 7. New lists are
        /// built on each call, so callers can add targets without affecting other tests.
        /// </summary>
        private static List<SpikeSet> GetSimpleSpikeSet(int outputNeuronIndex)
        {
            var inputPattern0 =
                new List<Spike>
                    {
                        new Spike { Time = 2.0, NeuronIndex = 0 },
                        new Spike { Time = 1, NeuronIndex = 1 },
                        new Spike { Time = 2.1, NeuronIndex = 2 },
                    };
            var outputPattern0 = new List<Spike> { new Spike { Time = 15, NeuronIndex = outputNeuronIndex } };

            var inputPattern1 =
                new List<Spike>
                    {
                        new Spike { Time = 1.0, NeuronIndex = 0 },
                        new Spike { Time = 2.1, NeuronIndex = 2 }
                    };
            var outputPattern1 = new List<Spike> { new Spike { Time = 7, NeuronIndex = outputNeuronIndex } };

            return new List<SpikeSet>
                        {
                            new SpikeSet { InputSpikes = inputPattern0, OutputSpikes = outputPattern0 },
                            new SpikeSet { InputSpikes = inputPattern1, OutputSpikes = outputPattern1 }
                        };
        }
    }
}
