// Runs the coroutines of objects that are no MonoBehaviour.
[PersistentSingleton]
public class CoroutineHost : Singleton<CoroutineHost>
{
}
