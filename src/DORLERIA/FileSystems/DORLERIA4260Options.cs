/*
 * Serializable option values: None, or 0x01 to disable schema installation.
 */
using System;

namespace DORLERIA.FileSystems
{
    [Serializable]
    public enum DORLERIA4260Options
    {
        None = 0,
        DisableSchemaInstallation = 0x01,
    }
}
