using System;
using System.Collections.Generic;
using System.Linq;
using SpikingNeuronNetwork.Lib.Interfaces;

namespace SpikingNeuronNetwork.Lib.Training
{
    /// <summary>
    /// Store the Error Derivatives with Respect to Each Synapse for Batch Training a Single Neuron Over 
    /// Multiple Firings
    /// </summary>
    public class ErrorDerivativeParametersBatch : IErrorDerivativeParameters
    {
        /// <summary>
        /// Error Derivative for each Synapse
        /// Item1: Error Derivative for all training runs
        /// Item2: total number of training 
        /// </summary>
        public Dictionary<Synapse, Tuple<double, int>> ErrorDerivativeTotal { get; set; }

        /// <summary>
        /// Constructor for ErrorDerivativeParametersBatch
        /// </summary>
        /// <param name="errorDerivativeParameters">ErrorDerivativeParameters Object that is converted to Batch</param>
        public ErrorDerivativeParametersBatch(ErrorDerivativeParameters errorDerivativeParameters)
        {
            // Each synapse starts with the first example's derivative and a count of one, so the
            // first example is counted once.
            ErrorDerivativeTotal = new Dictionary<Synapse, Tuple<double, int>>();

            foreach (Synapse synapse in errorDerivativeParameters.GetSynapses())
            {
                ErrorDerivativeTotal.Add(synapse, new Tuple<double, int>(errorDerivativeParameters.GetErrorDerivative(synapse), 1));
            }
        }

        /// <summary>
        /// Add an Error Derivative
        /// </summary>
        /// <param name="synapse">synapse to add error derivative for</param>
        /// <param name="errorDerivativeValue">error derivative value</param>
        public void AddErrorDerivative(Synapse synapse, double errorDerivativeValue)
        {
            // An existing synapse adds the value to its sum and raises its count; a new one starts
            // at count one, so synapses seen in only some examples are averaged over those
            // examples alone.
            if (ErrorDerivativeTotal.ContainsKey(synapse))
                ErrorDerivativeTotal[synapse] = new Tuple<double, int>(ErrorDerivativeTotal[synapse].Item1 + errorDerivativeValue, ErrorDerivativeTotal[synapse].Item2 + 1);
            else
                ErrorDerivativeTotal.Add(synapse, new Tuple<double, int>(errorDerivativeValue, 1));
        }

        /// <summary>
        /// Returns all synapses with active training
        /// </summary>
        /// <returns>Synapse lsit</returns>
        public List<Synapse> GetSynapses()
        {
            return ErrorDerivativeTotal.Keys.ToList();
        }

        /// <summary>
        /// Returns synapse error derivative
        /// </summary>
        /// <param name="synapse">synapse with respect to which the error is being differentiated</param>
        /// <returns>derivative value</returns>
        public double GetErrorDerivative(Synapse synapse)
        {
            // Returns the mean derivative over the examples that touched this synapse, for example
            // a sum of 0.6 over 3 examples gives 0.2. The count is at least one for every stored
            // synapse.
            return (ErrorDerivativeTotal[synapse].Item1)/(ErrorDerivativeTotal[synapse].Item2);
        }
    }
}
