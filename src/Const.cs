/*
 * These are the keys under which the provider's settings and custom data are stored, plus the
 * device_type values the platform reports. The stub platform's device summaries carry that same
 * device_type field.
 */
namespace Device.T2600Hz
{
    /// <summary>
    /// Keys of the provider's settings and custom data, and the platform's device types.
    /// </summary>
    public static class Const
    {
        public const string ProviderId = "ProviderId";
        public const string ConfigEnabled = "ConfigEnabled";
        public const string PrefIdAccountId = "PrefIdAccountId";
        public const string PrefUserId = "PrefUserId";
        public const string PrefTelExternalName = "PrefTelExternalName";
        public const string PrefCredsAsteriskHost = "PrefCredsAsteriskHost";
        public const string AsteriskHost = "AsteriskHost";
        public const string SelfContained = "SelfContained";
        public const string RegistrarId = "RegistrarId";
        public const string Space = " ";
        /// <summary>
        /// Default is a null constant, not an empty string, so anything given it receives null.
        /// </summary>
        public const string Default = null;

        /// <summary>
        /// The desk phone's type is reported as "sip_device", not as a name that matches the
        /// constant.
        /// </summary>
        public const string DeviceTypeDeskPhone = "sip_device";
        public const string DeviceTypeCellphone = "cellphone";
        public const string DeviceTypeSoftphone = "softphone";
    }
}
