/*
 * Defines a three-value enum whose members take the default values 0, 1 and 2.
 */
namespace QUALANIX
{
    public enum YearOption
    {
        OverrideAll,
        UseDischargeAndExcludeNulls,
        UseDischargeAndDefaultNulls
    }
}
