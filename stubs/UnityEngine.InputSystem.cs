// Stand-in of Unity's Input System package, for building the project outside Unity: the project only imports
// UnityEngine.InputSystem.Controls, so the namespace holds one empty placeholder type.
namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
    }
}
