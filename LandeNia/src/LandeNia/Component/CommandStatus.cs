/*
 * Command result codes: zero is success, FileAuth is one, and failures are negative, with the
 * login failures below -99.
 */
using NorneTia;

namespace LandeNia.Component
{
    public enum CommandStatus
    {
        Succeed = 0,

        FileAuth = 1,

        Failed = -1,

        LoginAccountNotFound = -100,

        LoginLicenseNotFound = -101,
    }
}
