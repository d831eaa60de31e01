using System.Configuration;

namespace GALTAVEX.Settings
{
    /// <summary>
    /// User settings of the ETT985 tester: the last COM port it found the tester on.
    /// </summary>
    public sealed class Galtavex : ApplicationSettingsBase
    {
        public static Galtavex Default { get; } = (Galtavex)Synchronized(new Galtavex());

        [UserScopedSetting, DefaultSettingValue("")]
        public string ComPort
        {
            get { return (string)this["ComPort"]; }
            set { this["ComPort"] = value; }
        }
    }

    public sealed class ESN100 : ApplicationSettingsBase
    {
        public static ESN100 Default { get; } = (ESN100)Synchronized(new ESN100());

        [UserScopedSetting, DefaultSettingValue("")]
        public string SerNo
        {
            get { return (string)this["SerNo"]; }
            set { this["SerNo"] = value; }
        }
    }

    public sealed class NmeaUdpFrmSettings : ApplicationSettingsBase
    {
        public static NmeaUdpFrmSettings Default { get; } = (NmeaUdpFrmSettings)Synchronized(new NmeaUdpFrmSettings());

        [UserScopedSetting, DefaultSettingValue("")]
        public string loggingFilepath
        {
            get { return (string)this["loggingFilepath"]; }
            set { this["loggingFilepath"] = value; }
        }
    }

    /// <summary>
    /// The network adapter the multicast sockets bind on.
    /// </summary>
    public sealed class Network : ApplicationSettingsBase
    {
        public static Network Default { get; } = (Network)Synchronized(new Network());

        [UserScopedSetting, DefaultSettingValue("")]
        public string NetworkName
        {
            get { return (string)this["NetworkName"]; }
            set { this["NetworkName"] = value; }
        }
    }

    /// <summary>
    /// The launcher's settings: where the update feed is, a URL or a file path ("" for none).
    /// </summary>
    public sealed class SelectTestFormSettings : ApplicationSettingsBase
    {
        public static SelectTestFormSettings Default { get; } = (SelectTestFormSettings)Synchronized(new SelectTestFormSettings());

        [UserScopedSetting, DefaultSettingValue("")]
        public string UpdateFeed
        {
            get { return (string)this["UpdateFeed"]; }
            set { this["UpdateFeed"] = value; }
        }
    }
}
