// Stand-in of UnityEngine.Pool, for building the project outside Unity. The project imports the namespace but uses
// none of its types, so only the placeholder type stands here.
namespace UnityEngine.Pool
{
    public class ObjectPool<T> where T : class { }
}
