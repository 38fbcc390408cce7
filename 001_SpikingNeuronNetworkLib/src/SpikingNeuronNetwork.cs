/*
 * Holds a spiking network as a square weight matrix plus one neuron object for each non-input
 * index, and simulates it one event at a time. Indices below NumInputs are inputs that only send
 * spikes. The remaining indices are neurons built by reflection in AssignNeurons, and each one
 * keeps a back-reference to this network. Row i of the matrix holds the weights leaving index i
 * and column j holds the weights arriving at j. RunSpikingNeuronNetwork pops the earliest spike
 * from a priority queue, passes it to every target neuron's ProcessSpike and reschedules each
 * target, collecting every spike into per-neuron firing histories. Training code reads and writes
 * weights through the internal accessors and forwards derivative requests to the neuron that
 * fired.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SpikingNeuronNetwork.Lib.Interfaces;
using SpikingNeuronNetwork.Lib.NeuronModels;
using SpikingNeuronNetwork.Lib.Training;

namespace SpikingNeuronNetwork.Lib
{
    public class SpikingNeuronNetwork
    {
        /// <summary>
        /// Threshold below which GetNeuronWeights treats a matrix entry as no connection, so tiny
        /// leftover weights do not become synapses.
        /// </summary>
        private const double Epsilon = 1e-10;
        /// <summary>
        /// Keyed by neuron index, from NumInputs up to matrix size minus one; input indices have no
        /// entry, so lookups with an input index throw KeyNotFoundException.
        /// </summary>
        private Dictionary<int, SpikingNeuron> _neurons;
        /// <summary>
        /// Sized (inputs + neurons) squared, with rows as source indices and columns as target
        /// indices; NumInputs is derived from its column count, so its size must stay consistent
        /// with NumNeuronsPerLayer.
        /// </summary>
        private readonly Matrix _weightMatrix;
        private readonly bool _isLayered;
        
        public int Id { get; set; }
        public IList<int> NumNeuronsPerLayer { get; private set; }

        public int NumInputs
        {
            get { return _weightMatrix.Cols - NumNeuronsPerLayer.Sum(); }
        }
        public bool IsLayered
        {
            get { return _isLayered;}
        }

        private readonly Random _random = new Random();

        public SpikingNeuronNetwork(int numInputs, int numNeurons, Type neuronType, double weightIni = 1E6,
            Dictionary<string, string> neuronProperties = null)
        {
            NumNeuronsPerLayer = new List<int>{numNeurons};
            // A single-population network counts as layered only when it holds exactly one neuron;
            // otherwise GetNeuronIndicesByLayer returns null for it.
            _isLayered = numNeurons == 1;
            // Any weightIni above 100, including the default, selects Matrix.RandomMatrix; smaller
            // values fill every entry with weightIni before the diagonal and the input columns are
            // cleared.
            _weightMatrix = weightIni > 100 ? Matrix.RandomMatrix(numInputs+numNeurons, numInputs+numNeurons,1,.5) : Matrix.ConstantMatrix(numInputs + numNeurons, numInputs + numNeurons, weightIni);
            
            //make all from == to weights 0
            for (var i = 0; i < _weightMatrix.Cols; i++)
            {
                _weightMatrix[i, i] = 0; //no self connections
            }

            // Clearing whole columns removes every connection into an input index, so an input can
            // never be a spike target.
            for (var j = 0; j < numInputs; j++) //input neurons are not allowed inputs
            {
                for (var i = 0; i < _weightMatrix.Rows; i++)
                    _weightMatrix[i, j] = 0;
            }

            AssignNeurons(numInputs, numNeurons, neuronType, neuronProperties);
        }

        /// <summary>
        /// Builds a feed-forward layout in which inputs feed only layer 0 and each later layer
        /// receives from every neuron of all earlier layers; every other entry stays zero.
        /// </summary>
        public SpikingNeuronNetwork(int numInputs, IList<int> numNeuronsPerLayer, Type neuronType, double weightIni = 1E6,
            Dictionary<string, string> neuronProperties = null)
        {
            NumNeuronsPerLayer = numNeuronsPerLayer;
            var numNeurons = numNeuronsPerLayer.Sum();
            var matrixSize = numInputs + numNeurons;
            _isLayered = true;
            _weightMatrix = Matrix.ZeroMatrix(matrixSize, matrixSize); //Initialize to 0
            for (int i = 0; i < numInputs; i++)
            {
                for (var j = numInputs; j < numInputs+numNeuronsPerLayer[0]; j++)
                {
                    // Random path: a 50% chance of a weight uniform in [-1, 1), for example
                    // NextDouble 0.75 gives 2 * 0.25 = 0.5, otherwise 0, which leaves no
                    // connection.
                    var w = weightIni > 100 ? 
                        _random.NextDouble() <= 0.5 ? 2 * (_random.NextDouble() - 0.5) : 0 : weightIni;
                    _weightMatrix[i, j] = w;
                }
            }

            // Example with 2 inputs and layers [3, 2, 1]: inputs 0-1 feed 2-4, then k=1 connects
            // sources 2-4 to 5-6, and k=2 connects sources 2-6 to 7.
            for (int k = 1; k < numNeuronsPerLayer.Count; k++)
            {
                for (var l = numInputs; l < numInputs + numNeuronsPerLayer.Take(k).Sum(); l++)
                {
                    for (var m = numInputs+numNeuronsPerLayer.Take(k).Sum(); m < numInputs+numNeuronsPerLayer.Take(k+1).Sum(); m++)
                    {
                        var w = weightIni > 100 ? 
                            _random.NextDouble() <= 0.5 ? 2 * (_random.NextDouble() - 0.5) : 0 : weightIni;
                        _weightMatrix[l,m] = w;
                    }
                }
            }

            for (var i = 0; i < _weightMatrix.Cols; i++)
            {
                _weightMatrix[i, i] = 0; //no self connections
            }

            for (var j = 0; j < numInputs; j++) //input neurons are not allowed inputs
            {
                for (var i = 0; i < _weightMatrix.Rows; i++)
                    _weightMatrix[i, j] = 0;
            }

            AssignNeurons(numInputs, numNeurons, neuronType, neuronProperties);
        }

        /// <summary>
        /// Used only by Clone; it takes the given objects as they are and does not call
        /// AssignNeurons.
        /// </summary>
        private SpikingNeuronNetwork(Random random, Matrix weightMatrix, bool isLayered, IList<int> numNeuronsPerLayer, Dictionary<int, SpikingNeuron> neurons)
        {
            _random = random;
            _weightMatrix = weightMatrix;
            _isLayered = isLayered;
            _neurons = neurons;
            NumNeuronsPerLayer = numNeuronsPerLayer;
        }

        /// <summary>
        /// Clones each neuron, but the new network receives the same Random instance and
        /// NumNeuronsPerLayer list as this one.
        /// </summary>
        public SpikingNeuronNetwork Clone()
        {
            var clonedNeurons = _neurons.ToDictionary(kvp => kvp.Key, kvp => (SpikingNeuron) kvp.Value.Clone());
            var newSnn = new SpikingNeuronNetwork(_random,_weightMatrix, _isLayered, NumNeuronsPerLayer, clonedNeurons );
            // The cloned neurons must point at the new network, otherwise their weight and output
            // lookups would still go through the original network.
            foreach (var key in clonedNeurons.Keys)
            {
                clonedNeurons[key].NeuronNetwork = newSnn;
            }
            return newSnn;
        }

        public ISpikingNeuron GetStandAloneNeuron(int neuronIndex)
        {
            return _neurons[neuronIndex].Clone();
        }

        /// <summary>
        /// This and the next three methods forward to the neuron whose index the history names, so
        /// an input or unknown index throws KeyNotFoundException.
        /// </summary>
        public List<double> CalculatePostSpikeDerivatives(NeuronFiringHistory neuronFiringHistory)
        {
            return _neurons[neuronFiringHistory.NeuronIndex].CalculatePostSpikeDerivatives(neuronFiringHistory);
        }

        public List<double> CalculatePostSpikeDerivativeNumerical(NeuronFiringHistory neuronFiringHistory)
        {
            return _neurons[neuronFiringHistory.NeuronIndex].CalculatePostSpikeDerivativesNumerical(neuronFiringHistory);
        }

        public Dictionary<Synapse, NeuronDerivativeParameters> CalculateOutputSpikeTimeDerivatives(NeuronFiringHistory neuronFiringHistory)
        {
            return _neurons[neuronFiringHistory.NeuronIndex].CalculateOutputSpikeTimeDerivatives(neuronFiringHistory);
        }

        public Dictionary<Synapse, NeuronDerivativeParameters> CalculateOutputSpikeTimeDerivativesNumerical(NeuronFiringHistory neuronFiringHistory)
        {
            return _neurons[neuronFiringHistory.NeuronIndex].CalculateOutputSpikeTimeDerivativesNumerical(neuronFiringHistory);
        }

        /// <returns>Dictionary of (NeuronIndex - OutputSpikes)</returns>
        public Dictionary<int, NeuronFiringHistory> RunSpikingNeuronNetwork(List<Spike> inputSpikes)
        {
            // Simulated time starts at 0 on every call; the state carried between runs lives in
            // the neurons, which ResetNetwork clears.
            double currentTime = 0;
            var outputSpikes = new Dictionary<int, NeuronFiringHistory>();

            var spikeQueue = new SpikePriorityQueue();
            spikeQueue.AddRange(inputSpikes);
            foreach (var kvp in _neurons)
            {
                // Each neuron's current NextSpikeTime is queued alongside the inputs, so a neuron
                // already set to fire is simulated without any input.
                spikeQueue.Add(new Spike {Time = kvp.Value.NextSpikeTime, NeuronIndex = kvp.Value.NeuronIndex});
            }

            // The check runs before each dequeue, so the spike that takes currentTime past 500 is
            // still fully processed before the loop stops.
            while (currentTime < 500 && spikeQueue.Count > 0)
            {
                //get soonest spike
                var currentSpike = spikeQueue.Dequeue();
                currentTime = currentSpike.Time;
                //neuron spikes
                if (currentSpike.NeuronIndex > NumInputs-1)
                {
                    if (outputSpikes.ContainsKey(currentSpike.NeuronIndex))
                    {
                        outputSpikes[currentSpike.NeuronIndex].OutputSpikes.Add(currentSpike);
                    }
                    else
                    {
                        outputSpikes.Add(currentSpike.NeuronIndex, new NeuronFiringHistory
                        {
                            NeuronIndex = currentSpike.NeuronIndex,
                            OutputSpikes = new List<Spike> {currentSpike},
                            SpikeStats = new SortedSet<SpikeStats>()
                        });
                    }
                    // The firing neuron restarts from its post-spike state at the spike time,
                    // before its targets receive the spike.
                    _neurons[currentSpike.NeuronIndex].State.Time = currentSpike.Time;
                    _neurons[currentSpike.NeuronIndex].State.StateVariable = _neurons[currentSpike.NeuronIndex].PostSpikeState;
                }

                //Get output neurons
                var outputNeurons = GetNeuronsOutputNeurons(currentSpike.NeuronIndex);

                // Each target processes the spike and may emit new spikes and statistics, which
                // are merged into its history even when it has not fired before.
                foreach (var outputNeuron in outputNeurons)
                {
                    // Captured before ProcessSpike changes NextSpikeTime, so the queue can find
                    // the entry scheduled under the old time.
                    var oldSpike = new Spike { Time = outputNeuron.NextSpikeTime, NeuronIndex = outputNeuron.NeuronIndex };
                    SpikeStats spikeStats;
                    var newSpikes = outputNeuron.ProcessSpike(currentSpike, out spikeStats);
                    if (outputSpikes.ContainsKey(outputNeuron.NeuronIndex))
                    {
                        outputSpikes[outputNeuron.NeuronIndex].OutputSpikes.AddRange(newSpikes);
                        if (spikeStats != null) outputSpikes[outputNeuron.NeuronIndex].SpikeStats.Add(spikeStats);
                    }
                    else
                    {
                        outputSpikes.Add(outputNeuron.NeuronIndex, new NeuronFiringHistory
                        {
                            NeuronIndex = outputNeuron.NeuronIndex,
                            OutputSpikes = new List<Spike>(newSpikes),
                            SpikeStats = spikeStats == null ? new SortedSet<SpikeStats>() : new SortedSet<SpikeStats>{spikeStats}
                        });
                    }
                 
                    //Updated queue with neuron's new spike; a neuron that has fired has no old spike
                    //left in the queue, so its new spike is added
                    if (!spikeQueue.Update(oldSpike, outputNeuron.NextSpikeTime) && !double.IsInfinity(outputNeuron.NextSpikeTime))
                        spikeQueue.Add(new Spike { Time = outputNeuron.NextSpikeTime, NeuronIndex = outputNeuron.NeuronIndex });
                }
            }

            return outputSpikes;
        }

        /// <summary>
        /// Resets only neuron state; the weights stay as they are.
        /// </summary>
        public void ResetNetwork()
        {
            foreach (var kvp in _neurons)
            {
                kvp.Value.ResetState();
            }
        }

        public List<Synapse> GetNeuronsInputSynapses(int neuronIndex)
        {
            return _neurons[neuronIndex].Weights.Select(x => x.Key).ToList();
        }

        /// <summary>
        /// Targets come from the neuron's row, as the column indices that FindAllIndexOfNot(0)
        /// reports.
        /// </summary>
        public List<Synapse> GetNeuronsOutputSynapses(int neuronIndex)
        {
            var row = _weightMatrix.GetRow(neuronIndex);
            var columnIndices = row.FindAllIndexOfNot(0);
            return columnIndices.Select(outputNeuronIndex => new Synapse(neuronIndex, outputNeuronIndex)).ToList();
        }

        /// <summary>
        /// Example with 2 inputs and layers [3, 2]: layer 1 starts at 2 + 3 = 5 and yields [5, 6].
        /// It returns null for an unlayered network or an out-of-range layer.
        /// </summary>
        public List<int> GetNeuronIndicesByLayer(int layerIndex)
        {
            if (!IsLayered || layerIndex >= NumNeuronsPerLayer.Count)
            {
                return null;
            }
            var begIndex = NumInputs + NumNeuronsPerLayer.Where((x, i) => i < layerIndex).Sum();
            return Enumerable.Range(begIndex, NumNeuronsPerLayer[layerIndex]).ToList();
        }

        /// <summary>
        /// Returns the last layer's indices, or null when the network is not layered.
        /// </summary>
        public List<int> GetOutputLayerNeuronIndices()
        {
            return GetNeuronIndicesByLayer(NumNeuronsPerLayer.Count-1);
        }

        /// <summary>
        /// Throws ArgumentException when an index is greater than the matrix dimension; rows are
        /// sources and columns are targets.
        /// </summary>
        internal double GetSynapticWeight(Synapse synapse)
        {
            if (synapse.InputNeuronIndex > _weightMatrix.Rows)
                throw new ArgumentException("Invalid Synapse: " + synapse);

            if (synapse.OutputNeuronIndex > _weightMatrix.Cols)
                throw new ArgumentException("Invalid Synapse: " + synapse);
            return _weightMatrix[synapse.InputNeuronIndex, synapse.OutputNeuronIndex];
        }

        /// <summary>
        /// Reads the neuron's column, meaning all weights arriving at it, and keeps only entries
        /// whose magnitude exceeds Epsilon; it returns null when the index is greater than the
        /// column count.
        /// </summary>
        internal Dictionary<Synapse, double> GetNeuronWeights(int neuronIndex)
        {
            if (neuronIndex > _weightMatrix.Cols)
                return null;
            var weightsList = new Dictionary<Synapse, double>();
            var row = _weightMatrix.GetCol(neuronIndex);

            for (int i = 0; i < row.Rows; i++)
            {
                if (Math.Abs(row[i, 0]) > Epsilon)
                {
                    weightsList.Add(new Synapse(i, neuronIndex), row[i, 0]);
                }
            }

            return weightsList;
        }

        /// <summary>
        /// Unlike GetSynapticWeight, an index greater than the matrix dimension is ignored silently
        /// rather than thrown.
        /// </summary>
        internal void SetSynapticWeight(Synapse synapse, double newValue)
        {
            if (synapse.InputNeuronIndex > _weightMatrix.Rows || synapse.OutputNeuronIndex > _weightMatrix.Cols)
                return;

            _weightMatrix[synapse.InputNeuronIndex, synapse.OutputNeuronIndex] = newValue;
        }

        /// <summary>
        /// Keeps only indices that have a neuron object, so the list never contains inputs.
        /// </summary>
        internal List<SpikingNeuron> GetNeuronsOutputNeurons(int neuronIndex)
        {
            var row = _weightMatrix.GetRow(neuronIndex);
            var columnIndices = row.FindAllIndexOfNot(0);
            return columnIndices.Where(_neurons.ContainsKey).Select(x => _neurons[x]).ToList();
        } 


        /// <summary>
        /// Requires neuronType to implement ISpikingNeuron, to have a public parameterless
        /// constructor and to be castable to SpikingNeuron; it creates numNeurons instances at
        /// indices from numInputs onward.
        /// </summary>
        private void AssignNeurons(int numInputs, int numNeurons, Type neuronType, Dictionary<string, string> neuronProperties = null)
        {
            _neurons = new Dictionary<int, SpikingNeuron>();
            if (!typeof(ISpikingNeuron).IsAssignableFrom(neuronType))
            {
                throw new ArgumentException("Neuron type " + neuronType.Name + " must derive from ISpikingNeuron");
            }
            var neuronConstructor = neuronType.GetConstructor(new Type[] { });
            if (neuronConstructor == null)
            {
                throw new ArgumentException("Neuron type " + neuronType.Name + " must implement an empty constructor");
            }

            foreach (var neuronIndex in Enumerable.Range(numInputs, numNeurons))
            {
                _neurons.Add(neuronIndex, (SpikingNeuron) neuronConstructor.Invoke(new object[]{}));
                _neurons[neuronIndex].NeuronNetwork = this;
                _neurons[neuronIndex].NeuronIndex = neuronIndex;
                var neuronPropertyInfos = neuronType.GetProperties();
                // Names with no matching writable public property are skipped; enum values are
                // parsed by name and all other values go through Convert.ChangeType, which throws
                // on text that cannot be converted.
                foreach (var neuronProperty in neuronProperties ?? new Dictionary<string, string>())
                {
                    var propertyInfo = neuronPropertyInfos.FirstOrDefault(x => x.Name == neuronProperty.Key);
                    if (propertyInfo == null || !propertyInfo.CanWrite) continue;
                    var propType = propertyInfo.PropertyType;
                    object propValue;
                    if (propType.BaseType != null && propType.BaseType.Name == "Enum")
                    {
                        propValue = Enum.Parse(propType, neuronProperty.Value);
                    }
                    else
                    {
                        propValue= Convert.ChangeType(neuronProperty.Value, propType);
                    }
                    propertyInfo.SetValue(_neurons[neuronIndex], propValue);

                }

                // Reset runs after the properties are applied, so the initial state reflects the
                // configured values.
                _neurons[neuronIndex].ResetState();
            }
        }
    }
}
