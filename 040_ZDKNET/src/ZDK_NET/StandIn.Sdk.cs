// Stand-in for the native ZDK softphone SDK: the members of its .NET layer that the softphone (036) calls and the
// decompiled wrapper (040) lacks, with no native call behind them. Settings are kept as given; what only the native
// SDK can do does not happen: the SDK's activation is refused (StartSDK reports ActivationStatus.Failed to the
// context's listener), the context does not start, no account registers, no call or audio device appears.
using System.Collections.Generic;

namespace ZDK_NET
{
    public enum ResultCode
    {
        Success,
        Failure
    }

    public enum ProtocolType
    {
        SIP
    }

    public enum TransportType
    {
        UDP
    }

    public enum RTCPFeedbackType
    {
        None
    }

    public enum ProxyProtocolType
    {
        HTTP
    }

    public enum ProxyModeType
    {
        Direct,
        UseSystemProxyConfig,
        ManualProxy
    }

    public partial class Result
    {
        internal static Result Failure(string text) { return new Result { Code = ResultCode.Failure, Text = text }; }

        public ResultCode Code { get; private set; }

        public string Text { get; private set; }
    }

    public partial class Context
    {
        internal const string NoSdk = "the native ZDK SDK is not available (stand-in)";
        private ContextEventsHandler m_Listener;
        private Activation m_Activation;
        private readonly ProxyManager m_ProxyManager = new ProxyManager();
        private readonly ContextConfiguration m_Configuration = new ContextConfiguration();
        private readonly AccountProvider m_AccountProvider = new AccountProvider();
        private readonly AudioEndpointControl m_AudioControls = new AudioEndpointControl();

        public ProxyManager ProxyManager { get { return m_ProxyManager; } }

        public ContextConfiguration Configuration { get { return m_Configuration; } }

        public AccountProvider AccountProvider { get { return m_AccountProvider; } }

        public AudioEndpointControl AudioControls { get { return m_AudioControls; } }

        public Activation Activation { get { return m_Activation ?? (m_Activation = new Activation { m_Context = this }); } }

        internal ContextEventsHandler Listener { get { return m_Listener; } }

        public void SetStatusListener(ContextEventsHandler listener) { m_Listener = listener; }

        public bool ContextRunning { get { return false; } }

        public Result StartContext() { return Result.Failure(NoSdk); }

        public void StopContext() { }
    }

    public partial class Activation
    {
        internal Context m_Context;

        public bool Activated { get { return false; } }

        /// <summary>
        /// The SDK's licence activation: refused here. The context's listener hears of it as the SDK
        /// would tell it.
        /// </summary>
        public Result StartSDK(string cacheFile, string user, string password)
        {
            ContextEventsHandler listener = m_Context.Listener;
            if (listener != null && listener.OnContextActivationCompleted != null)
                listener.OnContextActivationCompleted(m_Context, new ActivationResult { Status = ActivationStatus.Failed, Reason = Context.NoSdk });
            return Result.Failure("Activation refused: " + Context.NoSdk);
        }
    }

    public partial class ActivationResult
    {
        public ActivationStatus Status { get; internal set; }

        public string Reason { get; internal set; }
    }

    public partial class ProxyManager
    {
        public ProxyConfig ProxyConfig { get; private set; }

        public ProxyConfig CreateProxyConfig(ProxyProtocolType protocol, ProxyModeType mode, string host, uint port, string user, string password)
        {
            return new ProxyConfig { Protocol = protocol, Mode = mode, Host = host, Port = port, User = user, Password = password };
        }

        public void SetProxyConfig(ProxyConfig config) { ProxyConfig = config; }
    }

    public partial class ProxyConfig
    {
        public ProxyProtocolType Protocol { get; set; }
        public ProxyModeType Mode { get; set; }
        public string Host { get; set; }
        public uint Port { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
    }

    public partial class ContextConfiguration
    {
        public int SIPUdpPort { get; set; }
        public int RTPPort { get; set; }
        public string UserAgent { get; set; }
    }

    public partial class AccountProvider
    {
        public Account CreateUserAccount() { return new Account(); }
        public AccountConfig CreateAccountConfiguration() { return new AccountConfig(); }
        public SIPConfig CreateSIPConfiguration() { return new SIPConfig(); }
        public StunConfig CreateStunConfiguration() { return new StunConfig(); }
    }

    public partial class AccountConfig
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public ProtocolType Type { get; set; }
        public SIPConfig SIP { get; set; }
    }

    public partial class SIPConfig
    {
        public RTCPFeedbackType RTCPFeedback { get; set; }
        public bool EnablePreconditions { get; set; }
        public TransportType Transport { get; set; }
        public string Domain { get; set; }
        public bool EnableVideoFMTP { get; set; }
        public bool EnablePrivacy { get; set; }
        public bool HeaderDump { get; set; }
        public StunConfig Stun { get; set; }
    }

    public partial class StunConfig
    {
        public bool AllowOnPrivateAddress { get; set; }
        public bool AllowWithPrivateSipServer { get; set; }
        public bool STUNEnabled { get; set; }
        public string STUNServer { get; set; }
        public int STUNPort { get; set; }
        public int STUNRefresh { get; set; }
    }

    public partial class Account
    {
        private AccountEventsHandler m_Listener;

        public string AccountName { get; set; }
        public List<AudioVideoCodecs> MediaCodecs { get; set; }
        public AccountConfig Configuration { get; set; }
        public AccountStatus RegistrationStatus { get { return AccountStatus.None; } }

        public void SetStatusEventListener(AccountEventsHandler listener) { m_Listener = listener; }
        public Result CreateUser() { return Result.Failure(Context.NoSdk); }
        public Result RegisterAccount() { return Result.Failure(Context.NoSdk); }
        public Result UnRegister() { return Result.Failure(Context.NoSdk); }
        public ActiveCallCollection GetActiveCalls() { return new ActiveCallCollection(); }
    }

    /// <summary>
    /// The calls of an account.
    /// </summary>
    public class ActiveCallCollection : List<Call>
    {
    }

    public partial class Call
    {
        private CallEventsHandler m_Listener;

        public bool Muted { get; set; }
        public string CalleeNumber { get; internal set; }
        public CallStatus Status { get; internal set; }

        public void SetCallStatusListener(CallEventsHandler listener) { m_Listener = listener; }
        public Result Ringing() { return Result.Failure(Context.NoSdk); }
        public Result AcceptCall() { return Result.Failure(Context.NoSdk); }
        public Result HangUp() { return Result.Failure(Context.NoSdk); }
    }

    public partial class CallStatus
    {
        public CallLineStatus LineStatus { get; internal set; }
    }

    public partial class HeaderField
    {
        public string Name { get; internal set; }
        public List<string> Values { get; internal set; }
    }

    public partial class ExtendedError
    {
        public string Message { get; internal set; }
    }

    public partial class NetworkStatistics
    {
        public int CurrentInputBitrate { get; internal set; }
        public int CurrentOutputBitrate { get; internal set; }
        public int CurrentInputLossPermil { get; internal set; }
    }

    public partial class AudioDevice
    {
        public string Name { get; internal set; }
        public AudioDeviceType Type { get; internal set; }
    }

    public partial class AudioEndpointControl
    {
        private readonly List<AudioEventsHandler> m_Listeners = new List<AudioEventsHandler>();
        private readonly List<AudioDevice> m_Devices = new List<AudioDevice>();
        private AudioDevice m_Input, m_Output;
        private AutomaticGainControlType m_GainMode;
        private float m_Gain;

        public List<AudioDevice> AudioDevices { get { return m_Devices; } }
        public double OutputLevel { get; set; }
        public double MicLevel { get; set; }
        public EchoCancellationType EchoCancellation { get; set; }

        public void AddStatusListener(AudioEventsHandler listener) { m_Listeners.Add(listener); }
        public AudioDevice GetDeviceByName(string name) { return m_Devices.Find(d => d.Name == name); }
        public AudioDevice GetCurrentInputDevice() { return m_Input; }
        public AudioDevice GetCurrentOutputDevice() { return m_Output; }
        public void SetCurrentInputDevice(AudioDevice device) { m_Input = device; }
        public void SetCurrentOutputDevice(AudioDevice device) { m_Output = device; }
        public AutomaticGainControlType GetAutomaticGainControlMode() { return m_GainMode; }
        public float GetAutomaticGainControlGain() { return m_Gain; }
        public void SetAutomaticGainControlMode(AutomaticGainControlType mode, float gain) { m_GainMode = mode; m_Gain = gain; }
    }
}
