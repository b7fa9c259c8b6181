/*
 * Declares an empty class, with no members, in the AssemblyCSharp namespace.
 */
using UnityEngine;

namespace AssemblyCSharp{
    public class RandomEntities{}
}
