using System;

namespace MILEDEX.CompactGuid
{
    public static class CompactGuid
    {
        /// <summary>
        /// A new random Guid.
        /// </summary>
        public static Guid NewGuid()
        {
            return Guid.NewGuid();
        }
    }
}
