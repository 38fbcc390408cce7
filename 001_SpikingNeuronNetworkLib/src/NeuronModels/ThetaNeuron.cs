/*
 * Simulates a theta neuron whose phase follows dθ/dt = 1 − cos θ + Alpha·Io·(1 + cos θ). It fires
 * when the phase reaches π and restarts at −π. Between inputs the phase moves in closed form: with
 * u = tan(θ/2) the flow becomes du/dt = u² + Alpha·Io, so GetC2 gives u after any interval and
 * RemainingTimeToSpike gives the time left to reach π. RunThetaNeuron drains a time-ordered queue
 * of input spikes. AdvanceNeuronState moves the phase to a new time and reports the spikes it
 * crosses, and UpdateStateVariableOnSpike applies the jump from one input. The derivative methods
 * read the recorded SpikeStats to give, per synapse, how the first output spike time moves with
 * each weight and input time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SpikingNeuronNetwork.Lib.Interfaces;
using SpikingNeuronNetwork.Lib.Training;


namespace SpikingNeuronNetwork.Lib.NeuronModels
{
    public class ThetaNeuron : SpikingNeuron
    {
        public double Io { get; set; }

        public const double DefaultIo = -0.001d;
        /// <summary>
        /// Alpha and Offset are static, so changing them affects every ThetaNeuron at once,
        /// including values derived from them such as Beta and PositiveFixedPoint.
        /// </summary>
        public static double Alpha = 1.0d;
        public static double Offset = 1e-4;
        public override double PostSpikeState => -Math.PI;
        public override double SpikeThreshold => Math.PI;
        /// <summary>
        /// With Io &lt; 0 the neuron starts just above the upper fixed point, so it still drifts
        /// slowly toward a spike; for Io = −0.001 and Alpha = 1 that is about 0.0632 + 0.0001. With
        /// Io ≥ 0 it starts at phase 0.
        /// </summary>
        public override double InitialState => Io < 0 ? PositiveFixedPoint + Offset : 0;

        public override double RemainingTimeToSpike
        {
            get
            {
                // For Io > 0 the phase always reaches π, and the time left is how long u =
                // tan(θ/2) takes to grow from its current value to infinity.
                if (Io > 0)
                {
                    return 1/Beta * (SpikeThreshold/2 - Math.Atan(C1));
                }

                // For Io < 0 only a phase between PositiveFixedPoint and π keeps rising, so any
                // other phase gives infinity. This also holds for Io = 0, where the fixed point is
                // NaN and both comparisons fail.
                return State.StateVariable > PositiveFixedPoint && State.StateVariable < SpikeThreshold ? 1 / Beta * Atanh(1/C1) : double.PositiveInfinity;
            }
        }

        public override OperatingRegion OperatingRegion
        {
            get
            {
                if (Io > 0)
                {
                    return OperatingRegion.TonicSpiking;
                }

                // A phase inside (−θ*, θ*) settles back to rest, one at or above θ* heads for a
                // spike, and one at or below −θ* is still climbing back after a reset. With Io = 0
                // the fixed point is NaN, both tests fail and the result is Refractory.
                if (State.StateVariable < PositiveFixedPoint && State.StateVariable > -PositiveFixedPoint)
                {
                    return OperatingRegion.Quiescent;
                }

                return State.StateVariable >= PositiveFixedPoint ? OperatingRegion.SpikeGeneration : OperatingRegion.Refractory;
            }
        }

        /// <summary>
        /// The value is a time: the last queued input's time plus 1.5 times BaselineFiringTime (Io
        /// &lt; 0) or RemainingTimeToSpike (Io &gt; 0). For example, a last input at 10 with a
        /// BaselineFiringTime of 40 gives 70.
        /// </summary>
        public override double MaxNumericalIntegrationIterations
        {
            get
            {
                if (SpikeQueue.Count > 0)
                {
                    return SpikeQueue.Last().Time + 1.5*(Io < 0 ? BaselineFiringTime : RemainingTimeToSpike);
                }

                return 1.1 * BaselineFiringTime;
            }
        }

        /// <summary>
        /// One full turn from −π to π takes π/Beta, because u follows Beta·tan(Beta·t). The result
        /// is NaN when Io ≤ 0.
        /// </summary>
        public double Period => Io > 0 ? SpikeThreshold / Beta : double.NaN;

        public double Beta => Math.Sqrt(Math.Abs(Alpha * Io));

        /// <summary>
        /// Solves StateDerivative = 0, giving cos θ* = (1 + Alpha·Io)/(1 − Alpha·Io), which equals
        /// 2·atan(Beta). For Io = −0.001 and Alpha = 1 that is about 0.0632.
        /// </summary>
        public double PositiveFixedPoint => Io < 0 ? Math.Acos((1 + Alpha * Io) / (1 - Alpha * Io)) : double.NaN;

        /// <summary>
        /// Time from InitialState to π for Io &lt; 0, taken from the hyperbolic solution of du/dt =
        /// u² − Beta². InitialState sits only Offset above the fixed point, so the Atanh argument
        /// is just below 1 and the time is long.
        /// </summary>
        public double BaselineFiringTime => 1/Beta * Atanh(Beta/Math.Tan(InitialState/2));

        /// <summary>
        /// The current u = tan(θ/2) in units of Beta, the starting constant for the closed-form
        /// solutions.
        /// </summary>
        private double C1 => Math.Tan(State.StateVariable/2)/Beta;

        /// <summary>
        /// Resolves to the (numInputs, weightIni, newIo) overload, with no inputs and the default
        /// Io.
        /// </summary>
        public ThetaNeuron()
            : this(0, 1e+6d)
        {
        }

        public ThetaNeuron(SpikingNeuronNetwork network, int neuronIndex, double newIo = DefaultIo)
            : base(network, neuronIndex)
        {
            // Io is set before ResetState because InitialState depends on Io.
            Io = newIo;
            ResetState();
        }

        public ThetaNeuron(IReadOnlyList<double> weights, double newIo = DefaultIo)
            : base(weights)
        {
            Io = newIo;
            ResetState();
        }

        public ThetaNeuron(int numInputs = 3,
            double weightIni = 1e+6d,
            double newIo = DefaultIo)
            : base(numInputs, weightIni)
        {
            Io = newIo;
            ResetState();
        }

        /// <summary>
        /// With Io &lt; 0 this is zero at ±PositiveFixedPoint and negative between them. With Io
        /// &gt; 0 it is always positive, so the phase keeps circling.
        /// </summary>
        public override double StateDerivative(double phase)
        {
            return 1 - Math.Cos(phase) + Alpha*Io*(1 + Math.Cos(phase));
        }

        /// <summary>
        /// The Io passed to the constructor is overwritten by the initializer. NeuronNetwork is
        /// null, so the clone is not attached to any network.
        /// </summary>
        public override ISpikingNeuron Clone()
        {
            // The clone gets its own copy of the State, so running it leaves the original unchanged.
            return new ThetaNeuron(Weights.Select(x => x.Value).ToList(), DefaultIo)
            {
                NeuronIndex = NeuronIndex,
                NeuronNetwork = null,
                State = new NeuronState { StateVariable = State.StateVariable, Time = State.Time },
                Method = Method,
                Io = Io,
                Verbose = Verbose
            };
        }

        public override string ToString()
        {
            var builderTheta = new System.Text.StringBuilder();
            builderTheta.AppendLine("\nNeuron Properties: ");
            builderTheta.AppendLine("\tBeta: " + $"{Beta:0.0000}");
            builderTheta.AppendLine("\tIo: " + Io);
            builderTheta.AppendLine("\tPositive Fixed Point: " + $"{PositiveFixedPoint:0.0000}");
            builderTheta.AppendLine("\tPhase: " + $"{State.StateVariable:0.0000}");
            builderTheta.AppendLine("\tTime: " + $"{State.Time:0.0000}");
            builderTheta.AppendLine("\tNumber of Inputs: " + NumInputs);
            builderTheta.AppendLine("\tWeights: ");
            builderTheta.Append("\t\t");
            builderTheta.AppendLine(GetWeightsString(Weights));
            builderTheta.AppendLine();
            builderTheta.AppendLine();

            return builderTheta.ToString();
        }

        public override List<Spike> RunThetaNeuron(List<Spike> inputSpikes, int maxNumOutputSpikes = MaxNumOutputSpikes)
        {
            // Inputs earlier than the neuron's current time are dropped, and the rest are ordered
            // by time.
            SpikeQueue = SpikePriorityQueue.CreateSpikeQueue(inputSpikes, State.Time);
            var outSpikes = new List<Spike>();
            if (SpikeQueue.Count == 0)
            {
                return outSpikes;
            }

            if (Verbose)
            {
                Console.WriteLine("Input Spike Times: ");
                Console.Write(SpikeSet.GetSpikeTimesString(inputSpikes));
                Console.WriteLine("Baseline Firing Time: " + BaselineFiringTime);
                Console.WriteLine("Simulation Method: " + Method);
                Console.WriteLine();
            }

            switch (Method)
            {
                case SimulationMethod.EventDriven:
                    while (SpikeQueue.Count > 0)
                    {
                        SpikeStats stat;
                        var newSpikes = ProcessSpike(SpikeQueue.Dequeue(), out stat);
                        if (newSpikes != null)
                        {
                            outSpikes.AddRange(newSpikes);
                        }

                        // The limit is checked only after each whole input is processed, so one
                        // input that yields several spikes can take the count past
                        // maxNumOutputSpikes.
                        if (outSpikes.Count >= maxNumOutputSpikes)
                        {
                            return outSpikes;
                        }

                    }

                    // No input follows, so one predicted spike is appended if the neuron will
                    // still fire. With Io < 0 that is when the phase lies above the fixed point;
                    // with Io > 0 it is when there has been no output yet or the state has moved
                    // past the last output.
                    if (Io < 0 && State.StateVariable > PositiveFixedPoint || Io > 0 && (outSpikes.Count == 0 || State.Time > outSpikes.Last().Time))
                    {
                        outSpikes.Add(new Spike {NeuronIndex = NeuronIndex, Time = NextSpikeTime});
                        if (Verbose)
                        {
                            Console.WriteLine("---> " + outSpikes.Last());
                        }
                    }
                    break;

                case SimulationMethod.Numerical:
                    outSpikes = RunThetaNeuronNumerically(maxNumOutputSpikes);
                    break;
            }



            if (Verbose)
            {
                Console.WriteLine();
            }
            return outSpikes;
        }

        /// <summary>
        /// Entry k−1 is the sensitivity of input k's post-input phase to input k−1's post-input
        /// phase. It is the flow factor F(θpre_k)/F(θpost_k−1) times the jump factor (1 + cos
        /// θpost_k)/(1 + cos θpre_k). Fewer than two stats give an empty list.
        /// </summary>
        public override List<double> CalculatePostSpikeDerivatives(NeuronFiringHistory neuronFiringHistory)
        {
            var derivatives = new List<double>();
            SpikeStats previousStat = null;

            foreach (var spikeStat in neuronFiringHistory.SpikeStats)
            {
                if (previousStat == null)
                {
                    previousStat = spikeStat;
                    continue;
                }
                derivatives.Add((1+Math.Cos(spikeStat.PostSpikeState.StateVariable))*(Math.Pow(Math.Tan(spikeStat.PreSpikeState.StateVariable/2), 2) + Alpha*Io)/StateDerivative(previousStat.PostSpikeState.StateVariable));
                previousStat = spikeStat;
            }

            return derivatives;
        }

        public override Dictionary<Synapse, NeuronDerivativeParameters> CalculateOutputSpikeTimeDerivatives(NeuronFiringHistory neuronFiringHistory)
        {

            var effectivePreSpikePhase = double.NaN;
            var effectivePostSpikePhase = double.NaN;
            var effectiveWeight = double.NaN;
            var effectiveNumSpikeStats = 0;
            var allSynapses = Weights.Select(x => x.Key).ToList();
            var results = allSynapses.ToDictionary(synapse => synapse, synapse => new NeuronDerivativeParameters {OutputSpikeTimeToInputSpikeTimeDerivative = 0, OutputSpikeTimeToWeightDerivative = 0});


            if (neuronFiringHistory.OutputSpikes.Count == 0)
            {
                return results;
            }

            var actualFiringTime = neuronFiringHistory.OutputSpikes.First().Time;

            // Only the first output spike is differentiated. The inputs arriving before it count
            // as effective, and the last of them supplies the phases and weight used below.
            foreach (var spikeStat in neuronFiringHistory.SpikeStats.TakeWhile(spikeStat => spikeStat.PreSpikeState.Time < actualFiringTime))
            {
                effectivePreSpikePhase = spikeStat.PreSpikeState.StateVariable;
                effectivePostSpikePhase = spikeStat.PostSpikeState.StateVariable;
                effectiveWeight = spikeStat.Weight;
                effectiveNumSpikeStats++;
            }

            int effectiveInputSpikeIndex = effectiveNumSpikeStats - 1;


            // No input came before the first output, so every entry stays zero.
            if (effectiveNumSpikeStats == 0)
            {
                return results;    
            }

            
            // Closed form for a history with a single input; every other synapse keeps zero.
            if (neuronFiringHistory.SpikeStats.Count == 1)
            {
                var term1 = Math.Pow(Math.Tan(effectivePreSpikePhase / 2), 2) + Alpha * Io;
                var term2 = Math.Pow(Alpha * effectiveWeight, 2) + 2 * Alpha * effectiveWeight * Math.Tan(effectivePreSpikePhase / 2);
                results[neuronFiringHistory.SpikeStats.First().Synapse] = new NeuronDerivativeParameters
                {
                    OutputSpikeTimeToInputSpikeTimeDerivative = term2 / (term1 + term2)
                    , OutputSpikeTimeToWeightDerivative = -Alpha / (Math.Pow(Math.Tan(effectivePostSpikePhase / 2), 2) + Alpha * Io)
                };
                return results;
            }
            
            // Shared denominator: the phase velocity right after the last effective input.
            var divisor = StateDerivative(effectivePostSpikePhase);
            var postSpikeDers = CalculatePostSpikeDerivatives(neuronFiringHistory);

            var index = 0;
            foreach (var spikeStat in neuronFiringHistory.SpikeStats.Take(effectiveNumSpikeStats))
            {
                var derivativeSum = 1d;
                // Chains postSpikeDers from this input up to the last effective one. For example,
                // with three effective inputs, input 0 gets postSpikeDers[0]·postSpikeDers[1],
                // input 1 gets postSpikeDers[1], and input 2 gets the empty product 1.
                for (var i = index; i < effectiveInputSpikeIndex; i++)
                {
                    derivativeSum *= postSpikeDers[i];
                }
                // term2 is the weight derivative, and the input-time derivative is term2 scaled by
                // term1 = −w·(Alpha·w + 2·tan(θpre/2)).
                var term1 = -spikeStat.Weight*(Alpha*spikeStat.Weight + 2*Math.Tan(spikeStat.PreSpikeState.StateVariable/2));
                var term2 = -Alpha * (1 + Math.Cos(spikeStat.PostSpikeState.StateVariable)) / divisor * derivativeSum;
                // A synapse that appears in several stats keeps only the values of its last
                // effective stat, since each assignment overwrites the previous one.
                results[spikeStat.Synapse] = new NeuronDerivativeParameters
                {
                    OutputSpikeTimeToWeightDerivative = term2 //wrt weight
                    , OutputSpikeTimeToInputSpikeTimeDerivative = term1*term2
                };

                index++;
            }

            return results;
        }

        public override IEnumerable<Spike> UpdateStateVariableOnSpike(double weight)
        {
            // The input shifts u = tan(θ/2) by Alpha·weight; for example, phase 0 and weight 1
            // give 2·atan(1) = π/2. Since atan stays below π/2, the phase stays below π, so an
            // input never fires the neuron directly and no spike is returned.
            State.StateVariable = 2d * Math.Atan(Alpha * weight + Math.Tan(State.StateVariable / 2));
            return new List<Spike>();
        }

        public override IEnumerable<Spike> AdvanceNeuronState(double newTime)
        {
            var eventSpikes = new List<Spike>();
            var deltaTime = newTime - State.Time;
            // c2 is u after deltaTime along the current flow, and the new phase is 2·atan(c2).
            var c2 = GetC2(deltaTime);

            if (Io > 0)
            {
                var x = 2 * Math.Atan(c2);
                // 2·atan(c2) lies in (−π, π), so a result smaller than the old phase means the
                // phase wrapped through π. Any interval longer than Period also holds at least one
                // spike.
                if (x < State.StateVariable || deltaTime > Period)
                {
                    eventSpikes.Add(new Spike { NeuronIndex = NeuronIndex, Time = NextSpikeTime});
                    if (deltaTime > Period)
                    {
                        // Further spikes follow one Period apart. For example, Period 10, a start
                        // at time 0 and a newTime of 25 with a first spike at 3 give maxSpikes 2:
                        // the loop adds 13, and the last check adds 23 since 13 + 10 < 25.
                        var maxSpikes = Math.Floor(deltaTime/Period);
                        for (var i = 1; i < maxSpikes; i++)
                        {
                            eventSpikes.Add(new Spike { NeuronIndex = NeuronIndex, Time = eventSpikes.Last().Time + Period });
                        }

                        if (eventSpikes.Last().Time + Period < newTime)
                        {
                            eventSpikes.Add(new Spike { NeuronIndex = NeuronIndex, Time = eventSpikes.Last().Time + Period });
                        }
                    }
                }
                State.StateVariable = x;
            }
            else
            {
                // With Io < 0 at most one spike fits, because after a reset to −π the phase climbs
                // back toward the resting fixed point and needs new input to fire again.
                if (RemainingTimeToSpike < deltaTime)
                {
                    eventSpikes.Add(new Spike { NeuronIndex = NeuronIndex, Time = NextSpikeTime });
                }

                State.StateVariable = 2 * Math.Atan(c2);
                if (eventSpikes.Count > 0)
                {
                    // After a spike the phase restarts from PostSpikeState at the spike's time and
                    // follows the same flow on to newTime.
                    State.StateVariable = PostSpikeState;
                    State.Time = eventSpikes.Last().Time;
                    State.StateVariable = 2 * Math.Atan(GetC2(newTime - State.Time));
                }
            }

            State.Time = newTime;
            return eventSpikes;
        }


        /// <summary>
        /// For Io &lt; 0 this is u(t) = Beta·(C1 − tanh(Beta·t))/(1 − C1·tanh(Beta·t)), the
        /// solution of du/dt = u² − Beta². Otherwise it is the tangent addition formula, u =
        /// Beta·tan(atan(C1) + Beta·t).
        /// </summary>
        private double GetC2(double deltaTime)
        {
            if (Io < 0)
            {
                return Beta * (C1 + Math.Tanh(-Beta * deltaTime)) / (1 + C1 * Math.Tanh(-Beta * deltaTime));
            }

            return Beta*(C1 + Math.Tan(Beta*deltaTime))/(1 - C1*Math.Tan(Beta*deltaTime));

        }

        /// <summary>
        /// Inverse hyperbolic tangent for |x| &lt; 1; for example, Atanh(0.5) = 0.5·ln 3 ≈ 0.549.
        /// RemainingTimeToSpike passes it 1/C1 only when C1 &gt; 1.
        /// </summary>
        private static double Atanh(double x)
        {
            return 0.5*Math.Log((1 + x)/(1 - x));
        }
    }
}
