/*
 * Lists three objective kinds, suitibility, compactness and cost, numbered 0 to 2.
 */
namespace LanduseAllocation
{
    public enum EnuObjective
    {
        suitibility = 0,
        compactness = 1,
        cost = 2
    }
}
