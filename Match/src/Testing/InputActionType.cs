/*
 * Input action kind: press, release, or unaltered to leave the state as is.
 */
namespace Match.Testing
{
    public enum InputActionType
    {
        Unaltered,
        Press,
        Release
    }
}
