/*
 * Scores a spike train with half the sum of squared time differences and supplies the derivative
 * of that error with respect to each actual spike time. Both methods require at least as many
 * actual spikes as desired ones; extra actual spikes are dropped from the end in the order given.
 * Spikes are paired after sorting by neuron index, with ties broken by time. The derivative is
 * either analytical or a central difference that calls GetError, depending on SimulationMethod.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using SpikingNeuronNetwork.Lib.Interfaces;
namespace SpikingNeuronNetwork.Lib
{
    public class SumOfSquaredSpikingError : ISpikingError
    {
        public SimulationMethod SimulationMethod { get; set; }

        public double GetError(List<Spike> desiredOutputSpikes, List<Spike> actualOutputSpikes)
        {
            // Fewer actual spikes than desired spikes throws ArgumentException.
            if (desiredOutputSpikes.Count > actualOutputSpikes.Count)
            {
                throw new ArgumentException("Desired Spikes Count Must Not Be Greater Than The Actual Spike Count To Calculate Error");
            }

            if (actualOutputSpikes.Count > desiredOutputSpikes.Count)
            {
                actualOutputSpikes = actualOutputSpikes.Take(desiredOutputSpikes.Count).ToList();
            }

            // LINQ OrderBy is stable, so sorting by time and then by neuron gives neuron order
            // with time order within each neuron.
            desiredOutputSpikes = desiredOutputSpikes.OrderBy(x => x.Time).ToList();
            desiredOutputSpikes = desiredOutputSpikes.OrderBy(x => x.NeuronIndex).ToList();
            actualOutputSpikes = actualOutputSpikes.OrderBy(x => x.Time).ToList();
            actualOutputSpikes = actualOutputSpikes.OrderBy(x => x.NeuronIndex).ToList();
            var retVal = 0.0;
            for (int i = 0; i < desiredOutputSpikes.Count; i++)
            {
                // A neuron mismatch at any position means the per-neuron counts differ, which
                // throws.
                if (desiredOutputSpikes[i].NeuronIndex != actualOutputSpikes[i].NeuronIndex)
                {
                    throw new ArgumentException("Desired and Actual Spikes Counts On Each Neuron Must Be Equal To Calculate Error");
                }
                retVal += Math.Pow(desiredOutputSpikes[i].Time - actualOutputSpikes[i].Time, 2);
            }

            // Example for one neuron with desired times 3 and 5 and actual times 4 and 7: (1 + 4)
            // / 2 = 2.5.
            return retVal / 2.0;
        }

        public List<double> GetErrorToOutputSpikeTimeDerivative(List<Spike> desiredOutputSpikes, List<Spike> actualOutputSpikes)
        {
            if (desiredOutputSpikes.Count > actualOutputSpikes.Count)
            {
                throw new ArgumentException("Desired Spike Count Must Not Be Greater Than the Actual Spike Count To Calculate Error");
            }

            if (actualOutputSpikes.Count > desiredOutputSpikes.Count)
            {
                actualOutputSpikes = actualOutputSpikes.Take(desiredOutputSpikes.Count).ToList();
            }

            var derivativeList = new List<double>();


            if (SimulationMethod == SimulationMethod.Numerical)
            {
                // Each Time is changed in place on the caller's spike objects and restored
                // afterward, so the caller sees the spikes unchanged once the call returns.
                foreach (var actualOutputSpike in actualOutputSpikes)
                {
                    //calculate error for perturbed input
                    actualOutputSpike.Time -= 1E-4;
                    var errorMinus = GetError(desiredOutputSpikes, actualOutputSpikes);
                    
                    //calculate error for perturbed input
                    actualOutputSpike.Time += 2E-4;
                    var errorPlus = GetError(desiredOutputSpikes, actualOutputSpikes);
                    //reset spike to original input
                    actualOutputSpike.Time -= 1E-4;
                    // Central difference with step 1E-4; this list follows the order of the
                    // trimmed actual list, not the sorted order.
                    derivativeList.Add((errorPlus - errorMinus)/2E-4);
                }

                return derivativeList;
            }


            desiredOutputSpikes = desiredOutputSpikes.OrderBy(x => x.Time).ToList();
            desiredOutputSpikes = desiredOutputSpikes.OrderBy(x => x.NeuronIndex).ToList();
            actualOutputSpikes = actualOutputSpikes.OrderBy(x => x.Time).ToList();
            actualOutputSpikes = actualOutputSpikes.OrderBy(x => x.NeuronIndex).ToList();
            for (int i = 0; i < desiredOutputSpikes.Count; i++)
            {
                if (desiredOutputSpikes[i].NeuronIndex != actualOutputSpikes[i].NeuronIndex)
                {
                    throw new ArgumentException("Desired and Actual Spikes Counts On Each Neuron Must Be Equal To Calculate Error");
                }
                // Derivative of ½(desired − actual)² with respect to actual. Example: desired 3
                // and actual 4 give 1.
                derivativeList.Add(actualOutputSpikes[i].Time - desiredOutputSpikes[i].Time);
            }

            //SOS derived -error
            return derivativeList;
        }
    }
}
