// Stand-in for the licence library Protection.dll, which this repository does not have. It always
// refuses: each check ends the program, as the player's integrity checks do, and no trial days
// remain. It reads no key and makes none.
using System;

namespace Protection
{
    public static class ProtectionStatics
    {
        public static int daysRemaining;
    }

    public class Protection
    {
        public void TestCertificate()
        {
            Environment.Exit(-1);
        }
    }

    public class SecondProtection
    {
        public void TestCertificate()
        {
            Environment.Exit(-1);
        }
    }
}
