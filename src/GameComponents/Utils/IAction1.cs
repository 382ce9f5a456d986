/// <summary>
/// A callback object that performs one action on a single argument of type T.
/// </summary>
public interface IAction1<T>
{
    void DoAction(T obj);
}
