/*
 * Runs theta neurons under the numerical and the event-driven simulation methods and checks that
 * both give the same output spikes. Most tests build a neuron and pass it, with input spikes, to
 * the shared helper, which runs both methods from a reset state and asserts equal spike counts and
 * a mean-squared timing error below 0.01. The last test instead chains two neurons, feeding the
 * first one's event-driven output into a second one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using SpikingNeuronNetwork.Lib;
using SpikingNeuronNetwork.Lib.NeuronModels;

namespace SpikingNeuronNetwork.Test
{
    /// <summary>
    /// Tests for the Theta Neuron
    /// </summary>
    [TestClass]
    public class ThetaNeuronTests
    {
        /// <summary>
        /// Entries are not in time order: by time the order is inputs 1, 2, 0, 3. The helper
        /// removes, in place, every spike whose NeuronIndex is at or beyond the neuron's input
        /// count, so this shared list can shrink for any later test that uses it.
        /// </summary>
        public static List<Spike> InputSpikeTimes = new List<Spike>
        {
            new Spike { Time = 2.0, NeuronIndex = 0},
            new Spike { Time = 1.0, NeuronIndex = 1},
            new Spike { Time = 1.5, NeuronIndex = 2},
            new Spike { Time = 4, NeuronIndex = 3}
        };

        [TestMethod]
        public void ThetaNeuronRandomWeightsMethodTest()
        {
            var neuron = new ThetaNeuron(4, 1e6, -1e-3);
            // Uses the default cap of three output spikes per run, so at most three spike times
            // are compared.
            TestHelper.CompareNumericalAndEventDrivenSpikeTrains(neuron, InputSpikeTimes);
        }

        [TestMethod]
        public void ThetaNeuronIdenticalPositiveIoPositiveWeightsMethodTest()
        {
            var neuron = new ThetaNeuron(4, 2e-1, 1e-2);
            TestHelper.CompareNumericalAndEventDrivenSpikeTrains(neuron, InputSpikeTimes);
        }

        [TestMethod]
        public void ThetaNeuronIdenticalPositiveIoNegativeWeightsMethodTest()
        {
            var neuron = new ThetaNeuron(4, -1e-3, 1e-2);
            TestHelper.CompareNumericalAndEventDrivenSpikeTrains(neuron, InputSpikeTimes);
        }

        [TestMethod]
        public void ThetaNeuronIdenticalPositiveIoRandomizedWeightsMethodTest()
        {
            var neuron = new ThetaNeuron(4, 1e6, 1e-2);
            TestHelper.CompareNumericalAndEventDrivenSpikeTrains(neuron, InputSpikeTimes);
        }

        [TestMethod]
        public void ThetaNeuronIdenticalPositiveWeightsMethodTest()
        {
            var neuron = new ThetaNeuron(4, 1e-2, -1e-3);
            TestHelper.CompareNumericalAndEventDrivenSpikeTrains(neuron, InputSpikeTimes);
        }

        [TestMethod]
        public void ThetaNeuronIdenticalNegativeWeightsMethodTest()
        {
            var neuron = new ThetaNeuron(4, -1e-2, -1e-3);
            TestHelper.CompareNumericalAndEventDrivenSpikeTrains(neuron, InputSpikeTimes);
        }

        [TestMethod]
        public void ThetaNeuronSecondSpikeAfterFirstMethodTest()
        {
            // Fires at about 2.074 on input 0, then drifts from its reset phase until input 1 at
            // 6.0 makes it fire again at about 7.840.
            var neuron = new ThetaNeuron(new List<double> { 0.9, 0.8 }, -1e-3);
            // With only two inputs, any spike at index 2 or above would be dropped before
            // simulating.
            TestHelper.CompareNumericalAndEventDrivenSpikeTrains(neuron, new List<Spike> { new Spike { Time = 1.0, NeuronIndex = 0 }, new Spike { Time = 6.0, NeuronIndex = 1 } });
        }

        [TestMethod]
        public void ThetaNeuronSimultaneousInputsMethodTest()
        {
            // Both inputs fall in the same integration step, and both must be applied.
            var neuron = new ThetaNeuron(new List<double> { 0.4, 0.4 }, -1e-3);
            // Equal times and weights test whether a run applies only one of two coincident
            // inputs, which would change the spike count and fail the first assertion.
            TestHelper.CompareNumericalAndEventDrivenSpikeTrains(neuron, new List<Spike> { new Spike { Time = 1.0, NeuronIndex = 0 }, new Spike { Time = 1.0, NeuronIndex = 1 } });
        }

        [TestMethod]
        public void ThetaNeuronTonicSeveralPeriodsMethodTest()
        {
            // A period of about 31.4 and an input at 110 give spikes at 15.7, 47.1, 78.5 and 110.0
            // before the input, then one at 141.4.
            var neuron = new ThetaNeuron(new List<double> { 1e-4 }, 1e-2);
            // The 5 is the maximum output spike count, not the error threshold, so both runs stop
            // after the five spikes listed above; the error limit stays 0.01.
            TestHelper.CompareNumericalAndEventDrivenSpikeTrains(neuron, new List<Spike> { new Spike { Time = 110, NeuronIndex = 0 } }, 5);
        }

        [TestMethod]
        public void ThetaNeuronStackedTest()
        {
            // Up to 1000 trials; the first trial whose first neuron produces no spikes ends the
            // whole test, not just that trial.
            for (var i = 0; i < 1000; i++)
            {
                var neuron = new ThetaNeuron(4, 1e6, -1e-3);
                Console.WriteLine(neuron);

                neuron.Method = SimulationMethod.EventDriven;
                // It uses the default maximum output count.
                var eventDrivenSpikes = neuron.RunThetaNeuron(InputSpikeTimes).ToList();
                if (eventDrivenSpikes.Count <= 0)
                    break;

                Console.WriteLine("A second neuron is simulated in connection to the output of the previous neuron");
                // Its method is not set here, so it runs with whatever its constructor chose.
                var neuron2 = new ThetaNeuron(1, 1e6, -1e-3);
                // Every output spike goes to neuron2's single input 0.
                var inputSpikes = eventDrivenSpikes.Select(t => new Spike { Time = t.Time, NeuronIndex = 0 })
                    .ToList();

                var neuron2NumericalSpikes = neuron2.RunThetaNeuron(inputSpikes).ToList();

                // Only first spikes are ordered-checked, and a silent second neuron passes the
                // trial with no assertion.
                if (0 < neuron2NumericalSpikes.Count)
                {
                    // output spikes of the first neuron should occur before those of the second
                    Assert.IsTrue(eventDrivenSpikes.First().Time < neuron2NumericalSpikes.First().Time);
                }
            }
        }
    }
}
