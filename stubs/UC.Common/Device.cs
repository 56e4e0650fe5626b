// Stand-in for the host client's SDK (UC.Common): devices, their profiles, contacts, peers and
// calls. The host program that loads the plug-in can't be had here.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UC.Common.Contacts;
using UC.Common.Core;
using UC.Common.Device.Features;
using UC.Common.Graphics;
using UC.Common.Logging;

namespace UC.Common.Contacts
{
    public class ContactInfo
    {
        public string Tel { get; set; }
        public string DisplayName { get; set; }
        public InternalContactInfo InternalInfo { get; set; }

        public ContactInfo()
        {
        }

        public ContactInfo(string tel, string displayName)
        {
            Tel = tel;
            DisplayName = displayName;
        }

        public class InternalContactInfo
        {
            public string Department { get; set; }
            public string Email { get; set; }
        }
    }

    /// <summary>
    /// A contact as the host shows it: number and name.
    /// </summary>
    public class Contact
    {
        public ContactInfo Info { get; }

        public Contact(ContactInfo info) => Info = info;

        public override string ToString() => string.IsNullOrEmpty(Info.DisplayName) ? Info.Tel : $"{Info.DisplayName} <{Info.Tel}>";
    }
}

namespace UC.Common.Device
{
    public enum DeviceType
    {
        Mobile,
        Sip,
        Websocket,
        T2600Hz
    }

    public enum DeviceClass
    {
        Registrar,
        DeskPhone,
        Softphone,
        Mobile
    }

    public enum HookState
    {
        None,
        Ready,
        Failed,
        Deleted
    }

    public enum KeepAliveState
    {
        Periodic
    }

    public enum FeatureType
    {
        Telephony,
        CallHistory,
        Peer
    }

    public enum MonitorResult
    {
        Ok,
        Invalid
    }

    public interface IFeature
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DeviceDescriptionAttribute : Attribute
    {
        public string Name { get; }
        public DeviceType DeviceType { get; set; }

        public DeviceDescriptionAttribute(string name) => Name = name;
    }

    public class DialingEndpoint
    {
        public string Id { get; }

        public DialingEndpoint(string id) => Id = id;
    }

    public class DialingEndpointInfo : DialingEndpoint
    {
        public string Username { get; }
        public string Name { get; }
        public DeviceClass DeviceClass { get; }
        public bool IsDefault { get; }
        public int Ordinal { get; set; }

        public DialingEndpointInfo(string id, string username, string name, DeviceClass deviceClass, bool isDefault)
            : base(id)
        {
            Username = username;
            Name = name;
            DeviceClass = deviceClass;
            IsDefault = isDefault;
        }
    }

    public class DeviceProfile
    {
        public string Id { get; }
        public DeviceClass DeviceClass { get; set; }
        public DeviceType DeviceType { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Server { get; set; }
        public int Port { get; set; }
        public string Domain { get; set; }
        public string Extension { get; set; }
        public AccessToken AccessToken { get; set; }
        public DialingEndpointInfo[] DialingEndpoints { get; set; }
        public string PlatformVersion { get; set; }
        public Dictionary<string, string> CustomData { get; } = new();

        public DeviceProfile(string id) => Id = id;
    }

    public static class DeviceProfileExtensions
    {
        /// <summary>
        /// The host fills in its audio settings here; this stand-in has none.
        /// </summary>
        public static DeviceProfile WithAudioInfo(this DeviceProfile profile) => profile;

        /// <summary>
        /// The host fills in its network settings here; this stand-in has none.
        /// </summary>
        public static DeviceProfile WithNetworkInfo(this DeviceProfile profile) => profile;
    }

    /// <summary>
    /// What the host hands a device when it loads it.
    /// </summary>
    public class DeviceLoadInfo
    {
        public AccessToken AccessToken { get; set; }
        public string Domain { get; set; }
        public string Username { get; set; }
        public string Host { get; set; }
        public string InternalTel { get; set; }
        public string ExternalTel { get; set; }
        public string OwnerName { get; set; }
        public string Department { get; set; }
        public string Email { get; set; }
        public Dictionary<string, string> CustomData { get; set; } = new();
    }

    /// <summary>
    /// A device as the host drives it: load, keep-alive and unload, and its ready and hook state.
    /// </summary>
    public abstract class DeviceBase
    {
        public DeviceType DeviceType { get; }
        public DeviceLoadInfo LoadInfo { get; private set; }
        public bool IsReady { get; private set; }
        public HookState HookState { get; private set; }
        public Contact OwnerContactInt { get; protected set; }
        public Contact OwnerContactExt { get; protected set; }

        protected DeviceBase(DeviceType deviceType) => DeviceType = deviceType;

        public abstract IFeature GetFeature(FeatureType type);

        protected abstract Task<object> InnerLoad(DeviceLoadInfo cfg);

        protected abstract Task InnerUnload(bool reset);

        protected abstract Task KeepAliveProc(KeepAliveState arg);

        public Task Load(DeviceLoadInfo info)
        {
            LoadInfo = info;
            return InnerLoad(info);
        }

        /// <summary>
        /// A failed keep-alive is logged, as the host does, and tried again at the next one.
        /// </summary>
        public async Task KeepAlive()
        {
            try
            {
                await KeepAliveProc(KeepAliveState.Periodic);
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, "Keep-alive failed", nameof(KeepAlive), 0);
            }
        }

        public Task Unload(bool reset = false) => InnerUnload(reset);

        public Contact CreateContact(ContactInfo info) => new Contact(info);

        protected void ReadyState(bool ready, HookState hookState = HookState.Ready)
        {
            IsReady = ready;
            HookState = hookState;
        }
    }

    public class Peer
    {
        public IFeature Feature { get; }
        public string Id { get; }
        public Contact Contact { get; }
        public string Group { get; }
        public string Email { get; }
        public bool IsMonitored { get; }
        public RawImage Photo { get; }

        public Peer(IFeature feature, string id, Contact contact, string group, string email, bool isMonitored, RawImage photo)
        {
            Feature = feature;
            Id = id;
            Contact = contact;
            Group = group;
            Email = email;
            IsMonitored = isMonitored;
            Photo = photo;
        }
    }

    public class PeerProfile
    {
        public RawImage Photo { get; set; }
    }

    public enum CallDirection
    {
        Incoming,
        Outgoing
    }

    public class CallHistoryItem
    {
        public string Id { get; }
        public CallDirection Direction { get; set; }
        public DateTime StartTimeUtc { get; set; }
        public Contact CallerContact { get; set; }
        public Contact CalledContact { get; set; }
        public TimeSpan Duration { get; set; }
        public bool IsAnswered { get; set; }
        public bool IsExternal { get; set; }

        public CallHistoryItem(string id) => Id = id;
    }

    public class PreparedNumber
    {
        public string DialString { get; }

        public PreparedNumber(string dialString) => DialString = dialString;
    }
}
