/*
 * Tests for theta-neuron networks covering construction, event-driven runs, cloning and the spike
 * priority queue. Construction tests check layer indexing, random synapse generation and rejection
 * of a non-neuron type. Inputs take indices 0 to numInputs-1 and neurons follow, so a network's
 * last index is its final neuron. Most run tests go through SpikeTrainTestHelper. It builds a
 * network with one shared initial weight and a baseline current "Io", runs it event-driven, then
 * reruns the output neuron alone. The two spike trains must match within 0.01.
 */
namespace SpikingNeuronNetwork.Test
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    using Microsoft.VisualStudio.TestTools.UnitTesting;

    using SpikingNeuronNetwork.Lib;
    using SpikingNeuronNetwork.Lib.NeuronModels;

    [TestClass]
    public class SpikingNeuronNetworkRunningTests
    {
        [TestMethod]
        public void ThetaNeuronNetworkLayeredTest()
        {
            // With three inputs at indices 0-2, layer 0 holds neuron 3 and layer 1 holds neurons 4
            // and 5, as the asserts below check.
            int[] netLayerNeuronCounts = { 1, 2 };
            var snn = new Lib.SpikingNeuronNetwork(3, netLayerNeuronCounts, typeof(ThetaNeuron), 1.0, null);

            Assert.IsTrue(snn.IsLayered);
            Assert.IsTrue(new List<int>() { 3 }.SequenceEqual(snn.GetNeuronIndicesByLayer(0)));
            Assert.IsTrue(new List<int> { 4, 5 }.SequenceEqual(snn.GetNeuronIndicesByLayer(1)));

            // Passing the total of 3 neurons as a plain count instead of per-layer counts builds a
            // network that reports itself unlayered.
            snn = new Lib.SpikingNeuronNetwork(3, netLayerNeuronCounts.Sum(), typeof(ThetaNeuron), 1.0, null);
            Assert.IsFalse(snn.IsLayered);
        }

        [TestMethod]
        public void ThetaNeuronNetworkRandomWeightsTest()
        {
            // Two inputs and twenty neurons give 22 * 20 - 20 = 420 possible synapses, about half
            // of them drawn with weights in [-1, 1), none into an input and none onto itself.
            var snn = new Lib.SpikingNeuronNetwork(2, 20, typeof(ThetaNeuron), 1e6, null);
            var numSynapses = 0;
            // Indices 0-21 cover both inputs and all twenty neurons, so every synapse in the
            // network is counted once by its source.
            for (var i = 0; i < 22; i++)
            {
                var outputSynapses = snn.GetNeuronsOutputSynapses(i);
                Assert.IsTrue(outputSynapses.All(x => x.OutputNeuronIndex >= 2 && x.OutputNeuronIndex != i));
                numSynapses += outputSynapses.Count;
                // Only neurons hold incoming weights, so the weight-range check starts after the
                // two inputs at index 2.
                if (i >= 2)
                {
                    Assert.IsTrue(snn.GetStandAloneNeuron(i).Weights.Values.All(w => Math.Abs(w) <= 1));
                }
            }

            // The bounds 150 and 270 bracket the roughly 210 synapses a random draw over 420
            // candidates should give, leaving room for chance.
            Assert.IsTrue(numSynapses > 150 && numSynapses < 270, "Synapses: " + numSynapses);
        }

        [TestMethod]
        public void ThetaNeuronNetworkBasicRunCompareOneInputTest()
        {
            var inputSpikeTimes = new List<Spike> { new Spike { Time = 1.0, NeuronIndex = 0 } };
            SpikeTrainTestHelper(1, 1, 0.15, 1e-3, inputSpikeTimes);
        }

        [TestMethod]
        public void ThetaNeuronNetworkBasicRunCompareTwoInputsTest()
        {
            var inputSpikeTimes = new List<Spike> { new Spike { Time = 2.0, NeuronIndex = 0 }, new Spike { Time = 1, NeuronIndex = 1 } };
            SpikeTrainTestHelper(2, 1, 0.1, 1e-3, inputSpikeTimes);
        }

        [TestMethod]
        public void ThetaNeuronNetworkBasicRunCompareThreeInputsTest()
        {
            var inputSpikeTimes =
                new List<Spike>
                    {
                        new Spike { Time = 2.0, NeuronIndex = 0 },
                        new Spike { Time = 1, NeuronIndex = 1 },
                        new Spike { Time = 2.1, NeuronIndex = 2 }
                    };
            SpikeTrainTestHelper(3, 1, 0.01, 1e-3, inputSpikeTimes);
        }

        [TestMethod]
        public void ThetaNeuronNetworkBasicRunCompareSecondSpikeTest()
        {
            // The neuron fires on input 0 and fires again on input 1, after its first spike.
            var inputSpikeTimes = new List<Spike> { new Spike { Time = 1.0, NeuronIndex = 0 }, new Spike { Time = 6.0, NeuronIndex = 1 } };
            SpikeTrainTestHelper(2, 1, 0.9, -1e-3, inputSpikeTimes);
        }

        [TestMethod]
        public void ThetaNeuronNetworkBasicRunNoOutputSpikesTest()
        {
            var inputSpikeTimes = new List<Spike> { new Spike { Time = 0.01, NeuronIndex = 0 } };
            SpikeTrainTestHelper(1, 1, -0.15, -1e-3, inputSpikeTimes);
        }

        [TestMethod]
        public void ThetaNeuronNetworkBasicRunAllInputSpikesComeBeforeNetworkTime()
        {
            var inputSpikeTimes = new List<Spike> { new Spike { Time = 0.01, NeuronIndex = 0 } };
            var snn = new Lib.SpikingNeuronNetwork(1, 1, typeof(ThetaNeuron), -0.15, new Dictionary<string, string> { { "Io", (-1e-3).ToString(CultureInfo.InvariantCulture) }, { "Method", "EventDriven" } });
            // The first run moves the network's time past the input at 0.01; the network is not
            // reset before the second run.
            snn.RunSpikingNeuronNetwork(inputSpikeTimes);
            // This changes the Spike object inside the list, so the second run sees the input at
            // 0.005, earlier than the network's current time.
            inputSpikeTimes.First().Time -= 0.005;
            Dictionary<int, NeuronFiringHistory> outputSpikes =     snn.RunSpikingNeuronNetwork(inputSpikeTimes);

            // Of the two neurons, only index 1 has a firing record, with start and end times of
            // -1.0 and empty output and stats.
            Assert.AreEqual(1, outputSpikes.Count); // only one 'neuron' was recorded since there is only 1 output spike
            Assert.AreEqual(1, outputSpikes.First().Key); // key should be 1 for first, and only, output spike
            Assert.AreEqual(-1.0, outputSpikes.First().Value.StartTime); // spike start time
            Assert.AreEqual(-1.0, outputSpikes.First().Value.EndTime); // spike end time, same as start so it doesn't stay active over a timestep
            Assert.AreEqual(0, outputSpikes.First().Value.OutputSpikes.Count); // since no neurons fire due to spike time constraint, should be no output spikes
            Assert.AreEqual(0, outputSpikes.First().Value.SpikeStats.Count); // spike history should be empty
        }

        [TestMethod]
        public void ThetaNeuronNetworkCloneLeavesOriginalTest()
        {
            var inputSpikeTimes = new List<Spike> { new Spike { Time = 1.0, NeuronIndex = 0 } };
            var snn = new Lib.SpikingNeuronNetwork(1, 1, typeof(ThetaNeuron), 0.5, new Dictionary<string, string> { { "Io", (-1e-3).ToString(CultureInfo.InvariantCulture) }, { "Method", "EventDriven" } });
            // Running the clone must not move the original network's neurons past the input.
            snn.Clone().RunSpikingNeuronNetwork(inputSpikeTimes);
            // Index 1 is the single neuron after the single input; one spike here shows the
            // clone's run left the original's state alone.
            Assert.AreEqual(1, snn.RunSpikingNeuronNetwork(inputSpikeTimes)[1].OutputSpikes.Count);
        }

        [TestMethod]
        public void SpikePriorityQueueRemoveOnlyMatchingSpikeTest()
        {
            // A spike of neuron 1 at a time that holds only spikes of other neurons is not there to
            // remove or update.
            var queue = new SpikePriorityQueue(new List<Spike> { new Spike { Time = 1.0, NeuronIndex = 0 } });
            // Remove reports false and Count stays 1, so a spike at the same time with another
            // neuron index is not treated as a match.
            Assert.IsFalse(queue.Remove(new Spike { Time = 1.0, NeuronIndex = 1 }));
            Assert.AreEqual(1, queue.Count);

            queue.Add(new Spike { Time = 1.0, NeuronIndex = 2 });
            // Update likewise returns false for the absent spike and adds nothing, leaving the two
            // queued spikes.
            Assert.IsFalse(queue.Update(new Spike { Time = 1.0, NeuronIndex = 1 }, 3.0));
            Assert.AreEqual(2, queue.Count);
        }

        [TestMethod]
        [ExpectedException(typeof(ArgumentException))]
        public void ThetaNeuronNetworkBadNeuronTypeTest()
        {
            // double is not a neuron model, so the constructor is expected to throw
            // ArgumentException.
            new Lib.SpikingNeuronNetwork(2, 1, typeof(double), 0.1, null);
        }

        private static void SpikeTrainTestHelper(
            int numInputs,
            int numNeurons,
            double weightIni,
            double baselineCurrent,
            List<Spike> inputSpikeTimes)
        {
            // The output neuron is the last index; for example, 2 inputs and 1 neuron give index
            // 2.
            int outputNeuronIndex = numInputs + numNeurons - 1;

            Lib.SpikingNeuronNetwork thetaNeuronNetwork =
                new Lib.SpikingNeuronNetwork(
                    numInputs,
                    numNeurons,
                    typeof(ThetaNeuron),
                    weightIni,
                    new Dictionary<string, string>
                        {
                            {
                                "Io", baselineCurrent.ToString(CultureInfo.InvariantCulture)
                            },
                             {
                                "Method", "EventDriven"
                            }
                        });

            // The result is keyed by neuron index, so the output neuron's train is read directly
            // by that index.
            Dictionary<int, NeuronFiringHistory> neuronFiringHistory = thetaNeuronNetwork.RunSpikingNeuronNetwork(inputSpikeTimes);
            List<Spike> actualSpikeTrain = neuronFiringHistory[outputNeuronIndex].OutputSpikes;

            // Run same stand-alone by itself and compare
            var standAloneNeuron = thetaNeuronNetwork.GetStandAloneNeuron(outputNeuronIndex);
            // The stand-alone neuron is set to event-driven and reset so it simulates from a fresh
            // state, matching the network run it is compared with.
            standAloneNeuron.Method = SimulationMethod.EventDriven;
            standAloneNeuron.ResetState();
            var outputSpikes = standAloneNeuron.RunThetaNeuron(inputSpikeTimes, 5).ToList();

            // Each spike time may differ by up to 0.01 between the network and the stand-alone
            // run.
            TestHelper.CompareSpikeTrains(actualSpikeTrain, outputSpikes, 0.01);
        }
    }
}
