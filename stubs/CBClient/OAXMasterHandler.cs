// Stand-in for the vendor's update/app-store web client (CBClient, class OAXMasterHandler), which
// can't be had. It holds only the members the application calls. The real client asks the
// vendor's web service; this one behaves as that service does when it can't be reached: every
// call fails with an HttpRequestException, which Application.CheckProgramVersion reports as
// T_ApplicationUpdateCheckFailed.
using System.Net.Http;

namespace CBClient
{
    public class OAXMasterHandler
    {
        private const string Unreachable = "The vendor's update service can't be reached (CBClient stand-in).";

        public bool ElementExists(string elementName)
        {
            throw new HttpRequestException(Unreachable);
        }

        public bool IsNewVersionAvailable(string elementName, string currentVersion)
        {
            throw new HttpRequestException(Unreachable);
        }

        public string GetCurrentVersionNumber(string elementName)
        {
            throw new HttpRequestException(Unreachable);
        }
    }
}
