/*
 * Defines a COM-visible value type holding two doubles and a flag, copied by value.
 */
using System.Runtime.InteropServices;

namespace SLTMTitleRunTime
{
    /// <summary>
    /// The fixed Guid gives this struct a stable COM identity.
    /// </summary>
    [ComVisible(true)]
    [Guid("204BE7DD-4602-4a65-B332-4C10122F4BF5")]
    public struct TaskInfo
    {
        public double duration;
        public double firstStop;
        public bool loopped;
    }
}
