// Stand-in for the maker's licence server client (DVDVideoSoft.SubscriptionMgr2). Activation never
// reaches a server and always refuses: zero codes, activation state 0, not HidLimit. Nothing, test
// or setting, makes it accept a key.
using System;
using System.Text;

namespace DVDVideoSoft.SubscriptionMgr2
{
    public class SubscriptionMgr
    {
        public void open()
        {
            // The stand-in keeps no subscription store, so there is nothing to open.
        }

        public ActivationResult activateSubscriptionOnServer(string serverAddress, string activationKey, string reserved1,
            string hardwareId, string productId, string reserved2, string subscriptionFile,
            string proxyAddress, int proxyPort, string proxyUserName, string proxyPassword)
        {
            return new ActivationResult();
        }

        /// <summary>Packs the hardware id text into Base64 of its UTF-8 bytes.</summary>
        public string packupHardwareId(string hardwareId)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(hardwareId));
        }
    }

    public class SubscriptionMgrException : Exception
    {
        public int SystemError;
        public int CustomError;
    }

    public class ActivationResult
    {
        public int ErrorCode;
        public int ExtendedErrorCode;
        public int WebServerActivationState;
        public int WebServerActivationInfo;
    }

    public static class SubscriptionMgrDefs
    {
        public enum SActivationInfo
        {
            None = 0,
            HidLimit = 1
        }
    }

    public static class SubscriptionHelper
    {
        public const string NewSubscriptionFileName = "subscription.dat";

        /// <summary>A loopback address; the stand-in never calls it.</summary>
        public const string ActivationAddress = "http://localhost/activate";

        public static string GetRegistrationResultString(int code)
        {
            return String.Format("Registration result code: {0}", code);
        }
    }
}
