/*
 * Chooses online updates per spike set or batch updates per epoch.
 */
namespace SpikingNeuronNetwork.Lib.Training
{
    public enum TrainingMethod
    {
        Online=0,
        Batch=1
    }
}
