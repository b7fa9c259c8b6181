using System;

namespace com.fenbenix.td.hints
{
    /// <summary>
    /// Inspector entry of HintManager.lockArray; the hint code reads nothing from it.
    /// </summary>
    [Serializable]
    public class LockVisibleArray
    {
    }
}
