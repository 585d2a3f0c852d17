using System;

namespace MILEDEX
{
    public static class CLIA
    {
        /// <summary>
        /// Glucose's name, the key of its concentration in a settings file.
        /// </summary>
        public const string GlucosemMName = "Glucose";
    }
}
