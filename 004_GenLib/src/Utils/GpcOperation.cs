/*
 * Names the four polygon clipping operations: difference, intersection, exclusive or and union.
 */
namespace GenLib.Utils
{
    public enum GpcOperation { Difference, Intersection, XOr, Union }
}
