using com.fenbenix.altm.Serializable;
using com.fenbenix.converter;
using UnityEngine;

namespace AssemblyCSharp{
    public class RandomEntities{}
}
