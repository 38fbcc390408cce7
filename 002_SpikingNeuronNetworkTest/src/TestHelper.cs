using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using SpikingNeuronNetwork.Lib;
using SpikingNeuronNetwork.Lib.Interfaces;

namespace SpikingNeuronNetwork.Test
{
    public class TestHelper
    {
        public static double Epsilon = 0.0001;

        /// <summary>
        /// Compares two spike trains of equal length index by index, so both must list spikes in
        /// the same order. The assertion fails when the mean squared time difference reaches the
        /// threshold.
        /// </summary>
        public static void CompareSpikeTrains(IReadOnlyCollection<Spike> spikeTrain1, IReadOnlyList<Spike> spikeTrain2, double threshold)
        {
            // Counts are checked first, because the indexed access below would throw or mismatch
            // when train 2 is shorter.
            Assert.AreEqual(spikeTrain1.Count, spikeTrain2.Count,
                "The Two Spike Trains Contain Different Numbers of Spikes! Unable to Compare.\n\tTrain 1: " +
                string.Join(", ", spikeTrain1) + "\n\tTrain 2: " + string.Join(", ", spikeTrain2));
            // Two empty trains count as agreeing, and the mean is skipped so there is no division
            // by zero.
            if (0 == spikeTrain1.Count)
            {
                Console.WriteLine("The Two Spike Trains Produced No Output Spikes!");
                Console.WriteLine();
            }
            else
            {
                // The mean squared error is taken over spike times only. For example, times 1.0
                // and 2.0 against 1.1 and 1.9 give (0.01 + 0.01) / 2 = 0.01.
                double output = spikeTrain1.Select((t, j) => Math.Pow(t.Time - spikeTrain2[j].Time, 2)).Sum();
                output /= spikeTrain1.Count;
                Assert.IsTrue(output < threshold,
                    "Output Spike Mean-Squared Error Between The Two Spike Trains is greater than " + threshold);
                Console.WriteLine("Output Spike Mean-Squared Error Between The Two Spike Trains: ");
                Console.WriteLine("\t" + output);
                Console.WriteLine();
            }
        }

        /// <summary>
        /// Helper Function to Compare combining the Theta Neuron and comparing the output from the numerical 
        /// simulation to the output from the event-driven simulation.
        /// </summary>
        /// <param name="neuron">Theta Neuron to Simulate</param>
        /// <param name="inputSpikeTimes">Input Spike Trains for the Theta Neuron</param>
        /// <param name="maxNumOutputSpikes">Maximum Number of Generatedd Output Spikes (defaults to 3)</param>
        public static void CompareNumericalAndEventDrivenSpikeTrains(ISpikingNeuron neuron, List<Spike> inputSpikeTimes,
            int maxNumOutputSpikes = 3)
        {
            // remove additional input spikes not relevant to the neuron
            inputSpikeTimes.RemoveAll(x => x.NeuronIndex >= neuron.NumInputs);
            Console.WriteLine(neuron);

            neuron.Method = SimulationMethod.Numerical;
            var numericalSpikes = neuron.RunThetaNeuron(inputSpikeTimes, maxNumOutputSpikes).ToList();
            
            // The state is reset so the event-driven run starts from the same state as the
            // numerical run. Without it the second run would continue from where the first left
            // off.
            neuron.ResetState();
            neuron.Method = SimulationMethod.EventDriven;
            var eventDrivenSpikes = neuron.RunThetaNeuron(inputSpikeTimes, maxNumOutputSpikes).ToList();

            // The 0.01 bound is a mean squared error in the same time units as Spike.Time.
            CompareSpikeTrains(numericalSpikes, eventDrivenSpikes, 0.01);
        }
    }
}
