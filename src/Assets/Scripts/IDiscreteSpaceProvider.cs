/// <summary>
/// Supplies a DiscreteSpace; UniformSpaceProvider builds a new one per call.
/// </summary>
public interface IDiscreteSpaceProvider
{
    DiscreteSpace GetSpace();
}
