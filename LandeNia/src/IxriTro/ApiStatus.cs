/*
 * Result codes carried in the Status of login and login-status results; zero is success.
 */
using CommonUtil;

namespace IxriTro
{
    public enum ApiStatus
    {
        Succeed = 0,

        AccountNotFound = 1,

        LicenseNotFound = 2,
        
        TokenNotFound = 3,
        
        Failed = 4,
    }
}
