/*
 * Declares an empty internal class in the MP.Data namespace, with no members.
 */
namespace MP.Data
{
    internal class Constants
    {
    }
}
