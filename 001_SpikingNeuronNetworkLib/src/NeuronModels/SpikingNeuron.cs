using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SpikingNeuronNetwork.Lib.Interfaces;
using SpikingNeuronNetwork.Lib.Training;

namespace SpikingNeuronNetwork.Lib.NeuronModels
{
    /// <summary>
    /// A generic, abstract Spiking Neuron class used to instantiate an actual Neuron Model (such as the Theta or QIF Neuron Models)
    /// This solutions assumes that neurons in the forward network only send excitatory spikes to neurons in the next layer. 
    /// As such, X (w1,b1) -=--(w2,b2), = (w3,b3) w/ b, w >= 0
    /// And an inhibitory spike to a forward neuron is equivalent of (w < 0).
    /// </summary>
    public abstract class SpikingNeuron : ISpikingNeuron
    {
        public const int MaxNumOutputSpikes = 5;
        public static double Timestep = 0.0001;
        public static double Epsilon = 1e-10;
        protected Dictionary<Synapse, double> _weights;
        protected SpikePriorityQueue SpikeQueue;

        public abstract double PostSpikeState { get; }
        public abstract double SpikeThreshold { get; }
        public abstract double InitialState { get; }
        public abstract double RemainingTimeToSpike { get; }
        public abstract double MaxNumericalIntegrationIterations { get; }
        public abstract OperatingRegion OperatingRegion { get; }

        public abstract ISpikingNeuron Clone();

        public int NeuronIndex { get; set; }
        public SpikingNeuronNetwork NeuronNetwork { get; set; }
        public bool Verbose { get; set; }
        public NeuronState State { get; protected set; }
        public SimulationMethod Method { get; set; }

        public double NextSpikeTime
        {
            // Absolute time of the next spike: remaining time from the model plus the current
            // clock, e.g. 0.02 remaining at time 0.5 gives 0.52.
            get { return RemainingTimeToSpike + State.Time; }
        }

        public bool IsStandAloneNeuron
        {
            get { return NeuronNetwork == null; }
        }

        public int NumInputs
        {
            get
            {
                // A weight counts as an input only when its magnitude exceeds Epsilon, so
                // near-zero synapses are excluded; in a network only synapses from the network's
                // input neurons are counted.
                return IsStandAloneNeuron
                    ? Weights.Count(x => Math.Abs(x.Value) > Epsilon)
                    : Weights.Where(x => x.Key.InputNeuronIndex < NeuronNetwork.NumInputs).Count(x => Math.Abs(x.Value) > Epsilon);
            }
        }

        public Dictionary<Synapse, double> Weights
        {
            // Standalone neurons read their own dictionary; networked neurons always read the
            // network's weights, so _weights stays unset on that path.
            get { return IsStandAloneNeuron ? _weights : NeuronNetwork.GetNeuronWeights(NeuronIndex); }
        }

        /// <summary>
        /// A standalone neuron without inputs
        /// </summary>
        protected SpikingNeuron()
            : this(0, 1000000)
        {
        }

        private readonly Random _random = new Random();
        /// <summary>
        /// A Neuron instantiated from a network (either random or a predetermined weight is specified)
        /// </summary>
        /// <param name="network"></param>
        /// <param name="neuronIndex"></param>
        protected SpikingNeuron(SpikingNeuronNetwork network, int neuronIndex)
        {
            NeuronNetwork = network;
            NeuronIndex = neuronIndex;
            ResetState();
            Verbose = true;
            Method = SimulationMethod.EventDriven;
        }

        /// <summary>
        /// A Neuron instantiated from a supplied weight array (either random or a predetermined weight is specified)
        ///  with the number of inputs derived from the length of the supplied weights array
        /// </summary>
        /// <param name="weights"></param>
        protected SpikingNeuron(IReadOnlyList<double> weights)
        {
            int numWeights = weights.Count;
            // The neuron's own index equals the number of inputs, so synapses 0..n-1 all point to
            // index n and never collide with an input index.
            NeuronIndex = numWeights;
            _weights = new Dictionary<Synapse, double>(weights.Count);

            for (int i = 0; i < numWeights; i++)
            {
                _weights.Add(new Synapse(i, NeuronIndex), weights[i]);
            }

            ResetState();
            Verbose = true;
            Method = SimulationMethod.Numerical;
        }

        /// <summary>
        /// A standalone neuron with the given number of inputs (3 by default);
        /// weights above 100 are replaced by random weights in the range -1, 1
        /// </summary>
        /// <param name="numInputs"></param>
        /// <param name="weightIni"></param>
        protected SpikingNeuron(int numInputs = 3, double weightIni = 1000000)
        {
            _weights = new Dictionary<Synapse, double>(numInputs);
            NeuronIndex = numInputs;

            for (int i = 0; i < numInputs; i++)
            {
                // Any weightIni above 100 (the parameterless default is 1000000) yields a random
                // weight in [-1, 1) from 2*NextDouble()-1; otherwise every input gets weightIni.
                var weight = weightIni > 100 ? 2*_random.NextDouble() - 1 : weightIni;
                _weights.Add(new Synapse(i, NeuronIndex), weight);
            }

            ResetState();
            Verbose = true;
            Method = SimulationMethod.Numerical;
        }


        /// <summary>
        /// Used with numerical methods as it is assumed that the Derivative of the State Variable can be computed for all times
        /// </summary>
        /// <param name="maxNumOutputSpikes"></param>
        /// <returns></returns>
        public List<Spike> RunThetaNeuronNumerically(int maxNumOutputSpikes = MaxNumOutputSpikes)
        {
            var outputSpikes = new List<Spike>();

            // SpikeQueue must hold the input spikes before this runs; an empty queue returns no
            // output spikes without integrating.
            if (SpikeQueue.Count == 0) return outputSpikes;

            var prevState = State.StateVariable;
            var spikesSent = false;
            var currentInputSpike = SpikeQueue.Dequeue();
            var tMax = MaxNumericalIntegrationIterations;

            bool keepRunning = true;
            while (keepRunning)
            {
                // Forward Euler step: the new state is the previous state plus Timestep times the
                // derivative evaluated at the previous state.
                State.StateVariable = prevState + Timestep * (StateDerivative(prevState));

                // Every input spike whose time lies in the step's window [Time, Time + Timestep) is
                // applied in that step; a queue ordered by time is needed, since only the head spike
                // is checked.
                while (!spikesSent && currentInputSpike.Time >= State.Time && currentInputSpike.Time < State.Time + Timestep)
                {
                    var synapse = new Synapse(currentInputSpike.NeuronIndex, NeuronIndex);
                    SpikeStats spikeStats;
                    try
                    {
                        spikeStats = new SpikeStats()
                        {
                            PreSpikeState = new NeuronState() { StateVariable = State.StateVariable, Time = currentInputSpike.Time },
                            Weight = Weights[synapse],
                            Synapse = synapse
                        };
                    }
                    catch (KeyNotFoundException)
                    {
                        Console.WriteLine("Synapse: " + synapse);
                        Console.WriteLine("Weights: " + GetWeightsString(Weights));
                        throw;
                    }

                    UpdateStateVariableOnSpike(spikeStats.Weight);
                    spikeStats.PostSpikeState = new NeuronState() { StateVariable = State.StateVariable, Time = currentInputSpike.Time };
                    if (Verbose)
                    {
                        Console.WriteLine("*** Spike From Neuron " + currentInputSpike.NeuronIndex + " To Neuron " + NeuronIndex + " ***");
                        Console.WriteLine(spikeStats);
                    }

                    if (SpikeQueue.Count > 0)
                    {
                        currentInputSpike = SpikeQueue.Dequeue();
                    }
                    else
                    {
                        // Once the last input is applied, spikesSent stops any further input
                        // handling for the rest of the run.
                        spikesSent = true;
                    }
                }

                // Regions other than SpikeGeneration and TonicSpiking stop as soon as all inputs
                // are applied, since no output spike can follow.
                if (spikesSent && (OperatingRegion != OperatingRegion.SpikeGeneration && OperatingRegion != OperatingRegion.TonicSpiking)) break;

                // An output spike fires only on an upward crossing of the threshold between
                // consecutive steps, so one crossing never yields two spikes.
                if (State.StateVariable > SpikeThreshold && prevState <= SpikeThreshold)
                {
                    outputSpikes.Add(new Spike() { NeuronIndex = NeuronIndex, Time = State.Time });
                    if (Verbose) Console.WriteLine("---> " + outputSpikes.Last() + "\n");
                    // Resetting to PostSpikeState after the spike means the next threshold test
                    // starts below threshold.
                    State.StateVariable = PostSpikeState;
                    // Returns as soon as maxNumOutputSpikes spikes (5 by default) are recorded,
                    // leaving State at that step.
                    if (outputSpikes.Count == maxNumOutputSpikes)
                    {
                        return outputSpikes;
                    }
                }

                // Once all inputs are applied, the phase leaving PostSpikeState is moved past the
                // threshold, so no further output spike follows the last input.
                if (spikesSent && State.StateVariable > PostSpikeState && prevState <= PostSpikeState)
                {
                    State.StateVariable = SpikeThreshold - (State.StateVariable + PostSpikeState);
                }

                prevState = State.StateVariable;
                State.Time += Timestep;

                // Integration continues while time is within MaxNumericalIntegrationIterations,
                // which is compared with time here, not with a step count.
                if (State.Time <= tMax) continue;
                // SpikeGeneration keeps running past the limit, since the phase is drifting up to a
                // spike, until an output spike occurs after the current input spike's time.
                if (OperatingRegion == OperatingRegion.SpikeGeneration &&
                    (outputSpikes.Count == 0 || currentInputSpike.Time > outputSpikes.Last().Time))
                    continue;
                // TonicSpiking keeps running past the limit until an output spike occurs after the
                // current input spike's time; any other region stops here.
                if (OperatingRegion != OperatingRegion.TonicSpiking ||
                    (outputSpikes.Count != 0 && currentInputSpike.Time <= outputSpikes.Last().Time))
                    keepRunning = false;
            }
            return outputSpikes;
        }
        public abstract List<Spike> RunThetaNeuron(List<Spike> inputSpikes, int maxNumOutputSpikes = SpikingNeuron.MaxNumOutputSpikes);

        public List<double> CalculatePostSpikeDerivativesNumerical(NeuronFiringHistory neuronFiringHistory)
        {
            var results = new List<double>();
            SpikeStats previousSpikeStats = null;
            // resetState holds the same NeuronState object; the loop assigns new objects to State,
            // so the saved one is restored intact.
            var resetState = State;
            foreach (var spikeStat in neuronFiringHistory.SpikeStats)
            {
                // Each derivative relates a spike to the one before it, so the first SpikeStats
                // only seeds the pair and adds no result.
                if (previousSpikeStats == null)
                {
                    previousSpikeStats = spikeStat;
                    continue;
                }

                var spike = new Spike() { NeuronIndex = spikeStat.Synapse.InputNeuronIndex, Time = spikeStat.PreSpikeState.Time };

                State = new NeuronState() { StateVariable = previousSpikeStats.PostSpikeState.StateVariable, Time = previousSpikeStats.PostSpikeState.Time };
                // Central difference over the previous post-spike state: runs at -0.001 and
                // +0.001, then divides the change in post-spike state by 0.002.
                State.StateVariable -= 0.001;
                SpikeStats spikeStats1;
                ProcessSpike(spike, out spikeStats1);

                State = new NeuronState() { StateVariable = previousSpikeStats.PostSpikeState.StateVariable, Time = previousSpikeStats.PostSpikeState.Time };
                State.StateVariable += 0.001;
                SpikeStats spikeStats2;
                ProcessSpike(spike, out spikeStats2);

                // Results hold one value per consecutive pair, i.e. one fewer than the number of
                // SpikeStats.
                results.Add((spikeStats2.PostSpikeState.StateVariable - spikeStats1.PostSpikeState.StateVariable) / (0.001 * 2));
                previousSpikeStats = spikeStat;
            }
            State = resetState;
            return results;
        }
        public abstract List<double> CalculatePostSpikeDerivatives(NeuronFiringHistory neuronFiringHistory);

        public Dictionary<Synapse, NeuronDerivativeParameters> CalculateOutputSpikeTimeDerivativesNumerical(NeuronFiringHistory neuronFiringHistory)
        {
            var inputSpikes = neuronFiringHistory.SpikeStats.Select(spikeStat => new Spike() { NeuronIndex = spikeStat.Synapse.InputNeuronIndex, Time = spikeStat.PreSpikeState.Time }).ToList();
            // Exactly one output spike must be recorded; zero or several throw ArgumentException.
            if (neuronFiringHistory.OutputSpikes.Count > 1)
            {
                throw new ArgumentException("MIMO Training Not Implemented");
            }

            if (neuronFiringHistory.OutputSpikes.Count == 0)
            {
                throw new ArgumentException("Actual Output Spike Times are Missing");
            }

            var synapses = Weights.Select(x => x.Key).ToList();
            // Every synapse starts at zero derivatives, so synapses with no recorded input spike
            // keep zeros.
            var results = synapses.ToDictionary(synapse => synapse, synapse =>
                new NeuronDerivativeParameters()
                {
                    OutputSpikeTimeToInputSpikeTimeDerivative = 0,
                    OutputSpikeTimeToWeightDerivative = 0
                });
            var resetState = State;
            const double perturbation = 1e-5;
            foreach (var spikeStat in neuronFiringHistory.SpikeStats)
            {
                // The weight is found by input neuron index, so with duplicate input indices only
                // the first matching synapse is used.
                var originalSynapticWeight = Weights.First(x => x.Key.InputNeuronIndex == spikeStat.Synapse.InputNeuronIndex).Value;
                SetSynapticWeight(spikeStat.Synapse, originalSynapticWeight - perturbation);
                ResetState();
                // Each run restarts from the initial state so the perturbed runs differ only in
                // the weight; .First() throws if a perturbed run emits no output spike.
                var reducedWeightOutputSpikeTime = RunThetaNeuron(inputSpikes).First().Time;

                SetSynapticWeight(spikeStat.Synapse, originalSynapticWeight + perturbation);
                ResetState();
                var increasedWeightOutputSpikeTime = RunThetaNeuron(inputSpikes).First().Time;

                SetSynapticWeight(spikeStat.Synapse, originalSynapticWeight);
                // Central difference with step 1e-5: the output time difference divided by 2e-5.
                var outputSpikeTimeToWeightDerivative = (increasedWeightOutputSpikeTime - reducedWeightOutputSpikeTime) / (perturbation * 2);


                // The Spike in inputSpikes is changed in place and moved back afterwards, so later
                // iterations see the original times.
                var perturbedInputSpike = inputSpikes.First(x => x.NeuronIndex == spikeStat.Synapse.InputNeuronIndex);
                perturbedInputSpike.Time -= perturbation;
                ResetState();
                var earlierInputOutputSpikeTime = RunThetaNeuron(inputSpikes).First().Time;
                perturbedInputSpike.Time += perturbation * 2;
                ResetState();
                var laterInputOutputSpikeTime = RunThetaNeuron(inputSpikes).First().Time;
                var outputSpikeTimeToInputSpikeTimeDerivative = (laterInputOutputSpikeTime - earlierInputOutputSpikeTime) / (perturbation * 2);
                // After -1e-5 and +2e-5, this -1e-5 returns the input time to its original value.
                perturbedInputSpike.Time -= perturbation;

                var parameter = new NeuronDerivativeParameters()
                {
                    OutputSpikeTimeToWeightDerivative = outputSpikeTimeToWeightDerivative,
                    OutputSpikeTimeToInputSpikeTimeDerivative = outputSpikeTimeToInputSpikeTimeDerivative
                };

                results[spikeStat.Synapse] = parameter;
            }

            State = resetState;
            return results;
        }
        public abstract Dictionary<Synapse, NeuronDerivativeParameters> CalculateOutputSpikeTimeDerivatives(NeuronFiringHistory neuronFiringHistory);

        /// <summary>
        /// Calculate the derivative (first order ODE) of the neuron's state variable
        /// </summary>
        /// <param name="stateVariable"></param>
        /// <returns></returns>
        public abstract double StateDerivative(double stateVariable);

        /// <summary>
        /// Describe the forward propagation method of the neuron
        /// Neurons are updated iteratively or event-driven
        /// (Accumulate Inputs and Update State Variable or 
        /// Calculate the Next Spike Time)
        /// </summary>
        /// <returns></returns>
        public abstract IEnumerable<Spike> UpdateStateVariableOnSpike(double weight);
        /// <summary>
        /// Using the associated differential equation, advance (continuous ODE) the neuron's state until the supplied time.
        /// Returned is time indexed quantitites of interest, such as the output membrane voltage (eq: State)
        /// </summary>
        /// <param name="newTime"></param>
        /// <returns></returns>
        public abstract IEnumerable<Spike> AdvanceNeuronState(double newTime);

        public IEnumerable<Spike> ProcessSpike(Spike spike, out SpikeStats spikeStats)
        {
            // Input spikes earlier than the current state time are dropped, giving null stats and
            // no output spikes.
            if (State.Time > spike.Time) //Ignore Spike: N/A
            {
                spikeStats = null;
                return new List<Spike>();
            }

            //Update Membrane Voltage (takes spike weight into account)
            //Check if an output spike is ready to fire
            //If yes, reset to Neuron's initial state and return spike
            var spikes = AdvanceNeuronState(spike.Time).ToList();
            spikeStats = new SpikeStats()
            {
                PreSpikeState = new NeuronState() { StateVariable = State.StateVariable, Time = State.Time },
                Weight = Weights.First(x => x.Key.InputNeuronIndex == spike.NeuronIndex).Value,
                Synapse = new Synapse(spike.NeuronIndex, NeuronIndex)
            };
            var weightJumpSpikes = UpdateStateVariableOnSpike(spikeStats.Weight).ToList();
            // directSpike shows that the weight jump itself caused output, not the advance up to
            // the input time.
            var directSpike = (weightJumpSpikes.Count > 0);
            spikes.AddRange(weightJumpSpikes);

            spikeStats.PostSpikeState = new NeuronState() { StateVariable = State.StateVariable, Time = State.Time };

            if (Verbose)
            {
                Console.WriteLine("*** Spike From Neuron " + spike.NeuronIndex + " To Neuron " + NeuronIndex + " ***");
                Console.WriteLine(spikeStats);
                if (spikes.Count > 0)
                {
                    foreach (var s in spikes)
                        Console.WriteLine("---> " + s);
                }
                else
                {
                    Console.WriteLine("---> No Output Spikes Produced");
                }

                if (directSpike)
                {
                    Console.WriteLine("---> At least one output spike fired directly from input spike");
                }

                Console.WriteLine();
            }
            return spikes;
        }

        public void ResetState()
        {
            State = new NeuronState() { StateVariable = InitialState, Time = 0 };
        }
        public void SetSynapticWeight(Synapse synapse, double newValue)
        {
            if (IsStandAloneNeuron)
            {
                // Standalone neurons add a missing synapse instead of throwing, so this also grows
                // the weight set.
                if (_weights.ContainsKey(synapse))
                {
                    _weights[synapse] = newValue;
                }
                else
                {
                    _weights.Add(synapse, newValue);
                }
            }
            else
            {
                NeuronNetwork.SetSynapticWeight(synapse, newValue);
            }
        }
        protected static string GetWeightsString(Dictionary<Synapse, double> weights)
        {
            var weightsStringBuilder = new StringBuilder();
            weights.Keys.ToList().ForEach(x => weightsStringBuilder.AppendLine("\t" + weights[x] + "(" + x.InputNeuronIndex + "->" + x.OutputNeuronIndex + ")"));
            return weightsStringBuilder.ToString();
        }
    }
}
