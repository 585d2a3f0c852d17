using System;

namespace MILEDEX.Common
{
    /// <summary>
    /// The hardware a database is set up for. NONE, the answer when FORSCUS is not chosen at the
    /// first start, is the classic hardware; FORSCUS is the completed ForIscus hardware.
    /// </summary>
    public enum ISCUSHardwareVersion
    {
        Iscus_Classic = 1,
        ForIscus_Swe_Completed = 2,
        ForIscus_NoHatch_Read = 3,
        NONE = Iscus_Classic,
        FORSCUS = ForIscus_Swe_Completed
    }
}
