/*
 * Keeps spikes ordered by firing time in a SortedDictionary that maps each time to a FIFO queue of
 * neuron indices, so spikes with equal times come out in insertion order. Add, Enqueue and the
 * constructors insert, while Peek, Dequeue, Remove and Update match spikes by exact time and
 * index. Spikes are rebuilt from time and index on the way out, so Id and object identity are
 * lost. Count, Contains and enumeration work over the time keys, and enumeration yields ascending
 * time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SpikingNeuronNetwork.Lib
{
    public class SpikePriorityQueue : ICollection<Spike>
    {
        readonly SortedDictionary<double, Queue<int>> _baseQueue;

        public static SpikePriorityQueue CreateSpikeQueue(IEnumerable<Spike> inputSpikes, double currentTime)
        {
            var spikes = inputSpikes.ToList();
            var queue = new SpikePriorityQueue(spikes);
            if (queue.Count == 0)
            {
                return queue;
            }

            // Spikes strictly earlier than currentTime are discarded; one at exactly currentTime
            // stays.
            while (!queue.IsEmpty && currentTime > queue.PeekTime())
            {
                queue.Dequeue();
            }

            return queue;
        }


        public SpikePriorityQueue(IEnumerable<Spike> inputSpikes) : this()
        {

            foreach (var spike in inputSpikes)
            {
                Add(spike);
            }
        }

        public SpikePriorityQueue()
        {
            _baseQueue = new SortedDictionary<double, Queue<int>>();
        }

        public void Enqueue(Spike inputSpike)
        {
            // Duplicates are kept: a second spike with the same time and index adds another entry.
            if (_baseQueue.ContainsKey(inputSpike.Time))
            {
                _baseQueue[inputSpike.Time].Enqueue(inputSpike.NeuronIndex);
            }
            else
            {
                _baseQueue.Add(inputSpike.Time, new Queue<int>(new[] {inputSpike.NeuronIndex }));  
            }
        }

        public Spike Dequeue()
        {
            if (!IsEmpty)
            {
                // Peek gives the earliest time and the first index queued at it, and Remove then
                // takes that same first occurrence.
                var highestPriorityValue = Peek();
                Remove(highestPriorityValue);
                return highestPriorityValue;

            }
            throw new InvalidOperationException("Priority queue is empty");
        }


        public int DequeueValue()
        {
            return Dequeue().NeuronIndex;
        }

        public Spike Peek()
        {
            if (!IsEmpty)
            {
                var first = _baseQueue.First();
                return new Spike { Time = first.Key, NeuronIndex = first.Value.Peek() };
            }
            throw new InvalidOperationException("Priority queue is empty");
        }

        public double PeekTime()
        {
            return Peek().Time;
        }

        public bool IsEmpty
        {
            get { return _baseQueue.Count == 0; }
        }

        public bool Update(Spike oldSpike, double newFiringTime)
        {
            // Returns false without adding anything when the old spike is absent. An infinite new
            // time removes the spike without re-adding it.
            if(!Remove(oldSpike)) return false;

            if (!double.IsInfinity(newFiringTime))
            {
                Add(new Spike{Time = newFiringTime, NeuronIndex = oldSpike.NeuronIndex});        
            }
            
            return true;
        }

        public void AddRange(ICollection<Spike> spikes)
        {
            foreach (var spike in spikes)
            {
                Add(spike);
            }
        }

        public void Add(Spike spike)
        {
            Enqueue(spike);
        }

        public void Clear()
        {
            _baseQueue.Clear();
        }

        public bool Contains(Spike spike)
        {
            if (!_baseQueue.ContainsKey(spike.Time))
            {
                return false;
            }
            return _baseQueue[spike.Time].Contains(spike.NeuronIndex);
        }

        public int Count
        {
            get
            {
                // Sums every per-time queue, so the cost grows with the number of distinct times.
                return _baseQueue.Sum(x => x.Value.Count);
            }
        }

        public void CopyTo(Spike[] array, int arrayIndex)
        {
            var spikes = new List<Spike>();
            foreach (var kvp in _baseQueue)            
            {
                var qItems = kvp.Value.ToList();
                spikes.AddRange(qItems.Select(item => new Spike {Time = kvp.Key, NeuronIndex = item}));

            }
            // Copies in ascending time order; List.CopyTo throws if the array lacks room from
            // arrayIndex on.
            spikes.CopyTo(array, arrayIndex);   
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(Spike spike)
        {
            if (!Contains(spike))
            {
                return false;
            }

            // If the time holds only this index, the whole key is removed.
            if (_baseQueue[spike.Time].Count == 1)
            {
                _baseQueue.Remove(spike.Time);
                return true;
            }
            
            var qItems = _baseQueue[spike.Time].ToList();
            // List.Remove drops only the first matching index, and the queue is rebuilt in the
            // remaining order.
            qItems.Remove(spike.NeuronIndex);
            _baseQueue[spike.Time] = new Queue<int>(qItems);
            
            return true;
        }

        public IEnumerator<Spike> GetEnumerator()
        {
            // Yields a new Spike for each queued index, ascending by time and in queue order
            // within each time.
            var spikes = _baseQueue.SelectMany(kvp => kvp.Value.ToList(), (kvp, item) => new Spike {Time = kvp.Key, NeuronIndex = item});
            return spikes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
