/*
 * Holds the parts of a user-agent string and builds its parenthesized comment from four of them
 * joined by slashes.
 */
using System.Text;

namespace Intel.DSA.CommonCore.Models.Network
{
    public class UserAgent
    {
        public string ProgramName { get; set; }
        public string ProgramVersion { get; set; }
        public string InvokedProgram { get; set; }
        public string RequestInitiator { get; set; }
        public string InstalledDsaVersion { get; set; }
        public string InstallationId { get; set; }

        public string Comment
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                if (!string.IsNullOrEmpty(InvokedProgram))
                {
                    sb.Append(InvokedProgram);
                }
                sb.Append('/');

                if (!string.IsNullOrEmpty(RequestInitiator))
                {
                    sb.Append(RequestInitiator);
                }
                sb.Append('/');

                if (!string.IsNullOrEmpty(InstalledDsaVersion))
                {
                    sb.Append(InstalledDsaVersion);
                }
                sb.Append('/');

                if (!string.IsNullOrEmpty(InstallationId))
                {
                    sb.Append(InstallationId);
                }

                // The first three separators are always appended, so sb is never empty here, and
                // only trailing slashes are trimmed. Example: "A", empty, "2", empty builds
                // "A//2/" and returns "(A//2)"; all four empty returns "()".
                return sb.Length > 0 ? "(" + sb.ToString().TrimEnd('/') + ")" : string.Empty;
            }
        }
    }
}
