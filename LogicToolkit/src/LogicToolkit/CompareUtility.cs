/*
 * Maps the three-way result of IComparable<T>.CompareTo onto a ComparisonOp to give a single bool.
 */
namespace LogicToolkit;

using System;

[IgnoreGenerator]
public static class CompareUtility
{
    public static bool Compare<T>(T a, T b, ComparisonOp comparisonOp) where T : IComparable<T>
    {
        // Only the sign of CompareTo matters. Compare(3, 5, LessThan) gets a negative number and
        // returns true. An op outside the listed cases returns false.
        int num = a.CompareTo(b);
        switch (comparisonOp)
        {
            case ComparisonOp.Equals: return num == 0;
            case ComparisonOp.NotEquals: return num != 0;
            case ComparisonOp.GreaterThan: return num > 0;
            case ComparisonOp.GreaterThanOrEqual: return num >= 0;
            case ComparisonOp.LessThan: return num < 0;
            case ComparisonOp.LessThanOrEqual: return num <= 0;
            default: return false;
        }
    }
}
