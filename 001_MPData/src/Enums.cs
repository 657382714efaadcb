/*
 * Declares the public Enums class in MP.Data, which has no members.
 */
using System.ComponentModel.DataAnnotations;

namespace MP.Data
{
    public class Enums
    {

    }
}
