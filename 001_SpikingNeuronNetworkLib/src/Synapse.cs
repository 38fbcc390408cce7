/*
 * Identifies a directed connection by its source and target indices, with value equality so it can
 * serve as a dictionary key. Changing either property after insertion breaks lookups.
 */
namespace SpikingNeuronNetwork.Lib
{
    public class Synapse
    {
        public int InputNeuronIndex { get; set; }
        public int OutputNeuronIndex { get; set; }

        public Synapse(int inputNeuronIndex, int outputNeuronIndex)
        {
            InputNeuronIndex = inputNeuronIndex;
            OutputNeuronIndex = outputNeuronIndex;
        }

        public override string ToString()
        {
            return "(" + InputNeuronIndex + "->" + OutputNeuronIndex + ")";
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type must match, so a subclass instance never equals a base Synapse.
            if (obj.GetType() != GetType()) return false;
            return ((Synapse) obj).InputNeuronIndex == InputNeuronIndex && ((Synapse) obj).OutputNeuronIndex == OutputNeuronIndex;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Example: (2, 5) gives 794 ^ 5 = 799.
                return (InputNeuronIndex*397) ^ OutputNeuronIndex;
            }
        }
    }
}
