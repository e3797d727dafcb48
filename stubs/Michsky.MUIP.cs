// Stand-in of the Modern UI Pack asset, for building the project outside Unity. The project's files only import the
// namespace; this placeholder lets the import compile.
namespace Michsky.MUIP
{
    public class ButtonManager : UnityEngine.MonoBehaviour { }
}
