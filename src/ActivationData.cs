namespace PremiumMembershipOffer
{
    /// <summary>
    /// What the Activate button hands to the worker thread. The worker reads the key, the
    /// hardware id and the product id; the other four values are taken but not kept.
    /// </summary>
    class ActivationData
    {
        public readonly string sActivationKey;
        public readonly string sHardwareId;
        public readonly string sProductId;

        public ActivationData(string activationKey, string hardwareId, string productId, string computerName,
                              string browserIdentifier, string reserved1, string reserved2)
        {
            sActivationKey = activationKey;
            sHardwareId = hardwareId;
            sProductId = productId;
        }
    }
}
