namespace SpikingNeuronNetwork.Test
{
    using System;
    using System.Collections.Generic;

    using Microsoft.VisualStudio.TestTools.UnitTesting;

    using SpikingNeuronNetwork.Lib;

    [TestClass]
    public class SumOfSquaredSpikingErrorTests
    {
        [TestMethod]
        public void SumOfSquaredSpikingErrorOneOutputNeuronTest()
        {
            var desiredSpikeTimes = new List<Spike> { new Spike { NeuronIndex = 0, Time = 1.0 } };
            var actualSpikeTimes = new List<Spike> { new Spike { NeuronIndex = 0, Time = 1.1 } };

            // One spike 0.1 away from its target gives 0.1^2 = 0.01, so the expected 5e-3 implies
            // a factor of one half.
            SumOfSquareSpikingErrorTestHelper(desiredSpikeTimes, actualSpikeTimes, 5e-3);
        }

        [TestMethod]
        public void SumOfSquaredSpikingErrorTwoOutputNeuronsTest()
        {
            var desiredSpikeTimes = new List<Spike> { new Spike { NeuronIndex = 0, Time = 1.0 }, new Spike { NeuronIndex = 1, Time = 3.0 } };
            var actualSpikeTimes = new List<Spike> { new Spike { NeuronIndex = 0, Time = 1.1 }, new Spike { NeuronIndex = 1, Time = 2.8 } };

            // Squared offsets 0.01 and 0.04 add to 0.05, which is halved to 25e-3.
            SumOfSquareSpikingErrorTestHelper(desiredSpikeTimes, actualSpikeTimes, 25e-3);
        }

        /// <summary>
        /// Assert the proper functioning of the sum of square error of two spike train lists (training)
        /// </summary>
        /// <param name="desiredSpikeTimes"> The desired spike times of the network's output neurons (for a given network input spike train) </param>
        /// <param name="actualSpikeTimes"> The actual spike times of the network's output neurons (returned by network)</param>
        /// <param name="expectedError"> THe expected sum of square error </param>
        private static void SumOfSquareSpikingErrorTestHelper(List<Spike> desiredSpikeTimes, List<Spike> actualSpikeTimes, double expectedError)
        {
            var spikingError = new SumOfSquaredSpikingError();
            double actualError = spikingError.GetError(desiredSpikeTimes, actualSpikeTimes);

            Assert.IsTrue(Math.Abs(actualError - expectedError) < TestHelper.Epsilon);

            // Assert the error gradient is correct
            spikingError.SimulationMethod = SimulationMethod.Numerical;
            List<double> numericalDerivatives = spikingError.GetErrorToOutputSpikeTimeDerivative(desiredSpikeTimes, actualSpikeTimes);

            spikingError.SimulationMethod = SimulationMethod.EventDriven;
            List<double> analyticalDerivatives = spikingError.GetErrorToOutputSpikeTimeDerivative(desiredSpikeTimes, actualSpikeTimes);

            // Both modes must return one derivative per spike so that the lists can be compared
            // position by position.
            Assert.AreEqual(numericalDerivatives.Count, analyticalDerivatives.Count);

            for (int i = 0; i < numericalDerivatives.Count; i++)
            {
                Assert.IsTrue(Math.Abs(numericalDerivatives[i] - analyticalDerivatives[i]) < TestHelper.Epsilon);
            }
        }
    }
}
