/*
 * Reports a remote session when the SESSIONNAME environment variable is set and differs from
 * Console ignoring case; unset or blank means local.
 */
using System;
using CyteNor.Core.LogCore;

namespace CyteNor.Core.SystemTools
{
    public class TerminalSessionChecker
    {
        public static Boolean IsTerminalServerSession()
        {
            String nomSession = System.Environment.GetEnvironmentVariable("sessionname");

            return !String.IsNullOrWhiteSpace(nomSession) && !nomSession.Equals("console", StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
