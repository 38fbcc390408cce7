/*
 * Records one epoch's training error and the indices of neurons that did not fire, as a tuple with
 * a readable summary.
 */
using System;
using System.Collections.Generic;

namespace SpikingNeuronNetwork.Lib.Training
{
    public class TrainingStatsPerEpoch : Tuple<double, List<int>>
    {
        public TrainingStatsPerEpoch(double error, List<int> nonFiringNeuronIndices)
            : base(error, nonFiringNeuronIndices)
        {
        }

        /// <summary>
        /// Convert Training Stats into a String
        /// </summary>
        /// <returns>Return String</returns>
        public override string ToString()
        {
            // For example, error 0.5 with neurons 2 and 5 gives "Error of 0.5 with Neuron(s) 2,5
            // Not Firing".
            return "Error of " + Item1 + ((Item2.Count > 0)
                ? " with Neuron(s) " + string.Join(",", Item2) + " Not Firing"
                : " with All Neurons Firing");
        }
    }
}
