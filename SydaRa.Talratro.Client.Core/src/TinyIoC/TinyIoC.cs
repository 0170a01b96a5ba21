/*
 * Declares two enums choosing how the container acts on unregistered types and on failed named
 * resolutions.
 */
namespace TinyIoC
{
    #region Public enums

    public enum UnregisteredResolutionActions
    {
        AttemptResolve,

        Fail,

        GenericsOnly,
    }

    public enum NamedResolutionFailureActions
    {
        AttemptUnnamedResolution,

        Fail,
    }
    #endregion
}
