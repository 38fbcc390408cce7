using System;
using System.Collections.Generic;
using System.Linq;
using SpikingNeuronNetwork.Lib;
using SpikingNeuronNetwork.Lib.NeuronModels;

namespace SpikingNeuronNetwork.Console
{
    /// <summary>
    /// Runs one input pattern through two simulation methods of the same neuron, then chains the
    /// output into a second neuron.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Sample program demonstrating how to run spiking neuron simulations
        /// </summary>
        static void Main()
        {
			// Create a set of input spikes
			var inputSpikeTimes = new List<Spike>{
				new Spike(){Time=2, NeuronIndex=0},
				new Spike(){Time=1, NeuronIndex=1},
				new Spike(){Time=1.5, NeuronIndex=2},
				new Spike(){Time=4, NeuronIndex=3}
			};

			// Create a theta neuron with 4 inputs, each of weight 0.01, and a baseline current Io of -0.001
			var thetaNeuron1 = new ThetaNeuron(numInputs: 4, weightIni: .01, newIo: -.001);
			System.Console.WriteLine(thetaNeuron1);

			// Run the theta neuron using manual update rule to produce output spikes for the specified duration
			thetaNeuron1.Method = SimulationMethod.EventDriven;
			// ToList evaluates the run once, so the spikes can be counted and indexed by position
			// below.
			var outputSpikesManual = thetaNeuron1.RunThetaNeuron(inputSpikeTimes, 3).ToList();

			// Run the theta neuron using by-hand integration to produce output spikes for the specified duration   
			thetaNeuron1.ResetState();
			// The ResetState call above is needed so this run starts from the same state as the
			// first, not from where the manual run ended.
			thetaNeuron1.Method = SimulationMethod.Numerical;
			var outputSpikeTimes2 = thetaNeuron1.RunThetaNeuron(inputSpikeTimes, 3).ToList();

			// Check the differences in the method's output
			if (outputSpikesManual.Count != outputSpikeTimes2.Count)
			{
				// Unequal counts leave no one-to-one pairing, so no error is computed.
				System.Console.WriteLine("The Two Simulation Methods Produced Different Numbers of Output Spikes!");
				System.Console.WriteLine();
			}
			else if (outputSpikesManual.Count == 0)
			{
				// This branch keeps the average below from dividing by a zero count.
				System.Console.WriteLine("The Two Simulation Methods Produced No Output Spikes!");
				System.Console.WriteLine();
			}
			else
			{
				// Calculate the Mean-Squared Error between output spikes
				// Spikes are paired by position, which is valid here because both lists have the
				// same count. For example, times (1.2, 1.5) against (1.3, 1.5) give squared
				// differences 0.01 + 0, which divided by 2 is 0.005.
				var meanSquaredError = outputSpikesManual.Select((t, j) => Math.Pow(t.Time - outputSpikeTimes2[j].Time, 2)).Sum();
				meanSquaredError /= outputSpikesManual.Count;

				// Print the Mean-Squared Error to the console
				System.Console.WriteLine("Output Spike Mean-Squared Error Between Simulation Methods: ");
				System.Console.WriteLine("\t" + meanSquaredError);
				System.Console.WriteLine();
			}

            // The second neuron is only built when the first produced spikes to feed it.
            if (outputSpikesManual.Count > 0)
            {
                System.Console.WriteLine("A second neuron is simulated in connection to the output of the previous neuron");
                
                // Input the output of the previous neuron as input to this one, all on its single input 0 and
                // with the same spike times.
                var inputIntoSecondSpikes = outputSpikesManual.Select(t => new Spike() 
                    { Time = t.Time, NeuronIndex = 0 }).ToList();

                // Initialize the second neuron with 1 input of random weight (any weightIni above 100), and a
                // baseline current Io of -0.001.
                var thetaNeuron2 = new ThetaNeuron(numInputs: 1, weightIni: 1000000,
                    newIo: -0.001);

                // Simulate this neuron, which will simply "append" the spike times.
                thetaNeuron2.RunThetaNeuron(inputIntoSecondSpikes, 3);
            }

            // Waits for a key so the console window stays open to show the output.
            System.Console.ReadKey();
        }
    }
}
