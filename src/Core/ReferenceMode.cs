/*
 * Names the two choices for which selected shape serves as the reference.
 */
namespace WelbeLix.VSTO.Core
{
    public enum ReferenceMode
    {
        FirstSelected,
        LastSelected
    }
}
