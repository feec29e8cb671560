/*
 * Names the four polygon clipping operations: difference, intersection, exclusive or and union.
 * The GPC_* names are aliases with the same values, in the spelling of the GPC library's constants.
 */
namespace GenLib.Utils
{
    public enum GpcOperation
    {
        Difference,
        Intersection,
        XOr,
        Union,
        GPC_DIFF = Difference,
        GPC_INT = Intersection,
        GPC_XOR = XOr,
        GPC_UNION = Union
    }
}
