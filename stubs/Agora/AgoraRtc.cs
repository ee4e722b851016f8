// Stand-in for the Agora RTC SDK (agora_gaming_rtc): engine, channels, devices and their callbacks, fired on the frame runner.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

namespace agora_gaming_rtc
{
    public enum ERROR_CODE_TYPE
    {
        ERR_OK = 0,
        ERR_INVALID_ARGUMENT = 2,
        ERR_NOT_READY = 3,
        ERR_JOIN_CHANNEL_REJECTED = 17
    }

    public enum CLIENT_ROLE_TYPE
    {
        CLIENT_ROLE_BROADCASTER = 1,
        CLIENT_ROLE_AUDIENCE = 2
    }

    public enum CHANNEL_PROFILE
    {
        CHANNEL_PROFILE_COMMUNICATION = 0,
        CHANNEL_PROFILE_LIVE_BROADCASTING = 1
    }

    public enum USER_OFFLINE_REASON
    {
        USER_OFFLINE_QUIT = 0,
        USER_OFFLINE_DROPPED = 1
    }

    public enum AUDIO_ROUTE
    {
        ROUTE_EARPIECE = 1,
        ROUTE_SPEAKERPHONE = 3
    }

    public enum AUDIO_PROFILE_TYPE
    {
        AUDIO_PROFILE_DEFAULT = 0
    }

    public enum AUDIO_SCENARIO_TYPE
    {
        AUDIO_SCENARIO_CHATROOM_ENTERTAINMENT = 1,
        AUDIO_SCENARIO_GAME_STREAMING = 3
    }

    [Flags]
    public enum LOG_FILTER
    {
        OFF = 0,
        DEBUG = 0x080f,
        INFO = 0x000f,
        WARNING = 0x000e,
        ERROR = 0x000c,
        CRITICAL = 0x0008
    }

    public enum AUDIO_MIXING_DUAL_MONO_MODE
    {
        AUDIO_MIXING_DUAL_MONO_AUTO = 0,
        AUDIO_MIXING_DUAL_MONO_L = 1,
        AUDIO_MIXING_DUAL_MONO_R = 2,
        AUDIO_MIXING_DUAL_MONO_MIX = 3
    }

    public enum AUDIO_REVERB_TYPE
    {
        AUDIO_REVERB_ROOM_SIZE = 2
    }

    public enum AUDIO_EFFECT_PRESET
    {
        AUDIO_EFFECT_OFF = 0,
        ROOM_ACOUSTICS_KTV = 0x02010100
    }

    public enum DEGRADATION_PREFERENCE
    {
        MAINTAIN_BALANCED = 2
    }

    public enum FRAME_RATE
    {
        FRAME_RATE_FPS_30 = 30
    }

    public enum ORIENTATION_MODE
    {
        ORIENTATION_MODE_ADAPTIVE = 0
    }

    public enum VIDEO_MIRROR_MODE_TYPE
    {
        VIDEO_MIRROR_MODE_ENABLED = 1,
        VIDEO_MIRROR_MODE_DISABLED = 2
    }

    public enum AudioDeviceTestVolumeType
    {
        AudioTestRecordingVolume = 0,
        AudioTestPlaybackVolume = 1
    }

    public enum VideoContentHint
    {
        ContentHintMotion = 1
    }

    public enum AgoraVideoSurfaceType
    {
        Renderer = 0,
        RawImage = 1
    }

    public struct RtcStats
    {
    }

    public struct AudioVolumeInfo
    {
        public uint uid;
        public uint volume;
    }

    public struct ChannelMediaOptions
    {
        public bool autoSubscribeAudio;
        public bool autoSubscribeVideo;
        public bool publishLocalAudio;
        public bool publishLocalVideo;

        public ChannelMediaOptions(bool autoSubscribeAudio, bool autoSubscribeVideo, bool publishLocalAudio, bool publishLocalVideo)
        {
            this.autoSubscribeAudio = autoSubscribeAudio;
            this.autoSubscribeVideo = autoSubscribeVideo;
            this.publishLocalAudio = publishLocalAudio;
            this.publishLocalVideo = publishLocalVideo;
        }
    }

    public struct VideoDimensions
    {
        public int width;
        public int height;
    }

    public struct VideoEncoderConfiguration
    {
        public VideoDimensions dimensions;
        public FRAME_RATE frameRate;
        public int minFrameRate;
        public int minBitrate;
        public ORIENTATION_MODE orientationMode;
        public DEGRADATION_PREFERENCE degradationPreference;
        public VIDEO_MIRROR_MODE_TYPE mirrorMode;
    }

    public class ExternalVideoFrame
    {
        public enum VIDEO_BUFFER_TYPE
        {
            VIDEO_BUFFER_RAW_DATA = 1
        }

        public enum VIDEO_PIXEL_FORMAT
        {
            VIDEO_PIXEL_RGBA = 4
        }

        public VIDEO_BUFFER_TYPE type;
        public VIDEO_PIXEL_FORMAT format;
        public byte[] buffer;
        public int stride;
        public int height;
        public int cropLeft;
        public int cropTop;
        public int cropRight;
        public int cropBottom;
        public int rotation;
        public long timestamp;
    }

    public delegate void OnJoinChannelSuccessHandler(string channelName, uint uid, int elapsed);
    public delegate void OnReJoinChannelSuccessHandler(string channelName, uint uid, int elapsed);
    public delegate void OnLeaveChannelHandler(RtcStats stats);
    public delegate void OnUserJoinedHandler(uint uid, int elapsed);
    public delegate void OnUserOfflineHandler(uint uid, USER_OFFLINE_REASON reason);
    public delegate void OnAudioRouteChangedHandler(AUDIO_ROUTE route);
    public delegate void OnVolumeIndicationHandler(AudioVolumeInfo[] speakers, int speakerNumber, int totalVolume);
    public delegate void OnSDKErrorHandler(int error, string msg);
    public delegate void OnSDKWarningHandler(int warn, string msg);
    public delegate void OnTokenPrivilegeWillExpireHandler(string token);
    public delegate void OnAudioDeviceTestVolumeIndicationHandler(AudioDeviceTestVolumeType volumeType, int volume);
    public delegate void OnAudioDeviceStateChangedHandler(string deviceId, int deviceType, int deviceState);
    public delegate void ChannelOnJoinChannelSuccessHandler(string channelId, uint uid, int elapsed);
    public delegate void ChannelOnReJoinChannelSuccessHandler(string channelId, uint uid, int elapsed);
    public delegate void ChannelOnUserJoinedHandler(string channelId, uint uid, int elapsed);
    public delegate void ChannelOnUserOffLineHandler(string channelId, uint uid, USER_OFFLINE_REASON reason);
    public delegate void ChannelOnLeaveChannelHandler(string channelId, RtcStats rtcStats);
    public delegate void ChannelOnTokenPrivilegeWillExpireHandler(string channelId, string token);

    // What a joined channel (the engine's own or an AgoraChannel) shares: id, own uid, timing, stale-callback guard.
    internal class ChannelState
    {
        public string channelId;
        public uint uid;
        public string token;
        public int generation;
        public bool joined;
        public Stopwatch since;

        public bool InChannel { get { return since != null; } }

        public int Begin(string channelId, string token, uint uid)
        {
            this.channelId = channelId;
            this.token = token;
            // A uid of 0 gets a random uid from 1 to int.MaxValue - 1, chosen here. In the SDK, 0
            // lets the server assign the uid.
            this.uid = uid == 0 ? (uint)new System.Random().Next(1, int.MaxValue) : uid;
            since = Stopwatch.StartNew();
            joined = false;
            return ++generation;
        }

        public RtcStats End()
        {
            RtcStats stats = new RtcStats();
            since = null;
            joined = false;
            generation++;
            return stats;
        }
    }

    public sealed class IRtcEngine
    {
        private static IRtcEngine instance;
        private static readonly Dictionary<string, HashSet<uint>> remoteUsers = new Dictionary<string, HashSet<uint>>();

        public OnJoinChannelSuccessHandler OnJoinChannelSuccess;
        public OnReJoinChannelSuccessHandler OnReJoinChannelSuccess;
        public OnLeaveChannelHandler OnLeaveChannel;
        public OnUserJoinedHandler OnUserJoined;
        public OnUserOfflineHandler OnUserOffline;
        public OnAudioRouteChangedHandler OnAudioRouteChanged;
        public OnVolumeIndicationHandler OnVolumeIndication;
        public OnSDKErrorHandler OnError;
        public OnSDKWarningHandler OnWarning;
        public OnTokenPrivilegeWillExpireHandler OnTokenPrivilegeWillExpire;
        public OnAudioDeviceTestVolumeIndicationHandler OnAudioDeviceTestVolumeIndication;
        public OnAudioDeviceStateChangedHandler OnAudioDeviceStateChanged;

        private readonly ChannelState state = new ChannelState();
        private readonly List<AgoraChannel> channels = new List<AgoraChannel>();
        private readonly AudioEffectManager audioEffectManager = new AudioEffectManager();
        private readonly AudioRecordingDeviceManager recordingDeviceManager = new AudioRecordingDeviceManager();
        private readonly AudioPlaybackDeviceManager playbackDeviceManager = new AudioPlaybackDeviceManager();
        private bool destroyed;
        private bool speakerphone;
        private bool externalVideoSource;
        private string mixingFile;
        private int mixingVolume = 100;
        private int volumeInterval;
        private Stopwatch volumeClock;

        private IRtcEngine()
        {
            FrameRunner.OnFrame += Tick;
        }

        /// <summary>
        /// appId is ignored, and every call returns the same engine until Destroy. The SDK uses the
        /// App ID to initialize the engine.
        /// </summary>
        public static IRtcEngine GetEngine(string appId)
        {
            if (instance == null)
            {
                instance = new IRtcEngine();
            }
            return instance;
        }

        public static void Destroy()
        {
            if (instance != null)
            {
                instance.destroyed = true;
                FrameRunner.OnFrame -= instance.Tick;
                instance = null;
            }
        }

        // Hook for the start program: a remote user joins (joined true) or leaves the channel channelId.
        public static void SetRemoteUser(string channelId, uint uid, bool joined)
        {
            if (!remoteUsers.TryGetValue(channelId, out HashSet<uint> users))
            {
                users = new HashSet<uint>();
                remoteUsers[channelId] = users;
            }
            if (joined ? !users.Add(uid) : !users.Remove(uid))
            {
                return;
            }
            if (instance == null)
            {
                return;
            }
            if (instance.state.joined && instance.state.channelId == channelId)
            {
                if (joined)
                {
                    instance.OnUserJoined?.Invoke(uid, 0);
                }
                else
                {
                    instance.OnUserOffline?.Invoke(uid, USER_OFFLINE_REASON.USER_OFFLINE_QUIT);
                }
            }
            foreach (AgoraChannel channel in instance.channels.ToArray())
            {
                channel.RemoteUserChanged(channelId, uid, joined);
            }
        }

        // Hook for the start program: the service warns that the tokens of the joined channels are about to expire.
        public static void TokenWillExpire()
        {
            if (instance == null)
            {
                return;
            }
            if (instance.state.joined)
            {
                instance.OnTokenPrivilegeWillExpire?.Invoke(instance.state.token);
            }
            foreach (AgoraChannel channel in instance.channels.ToArray())
            {
                channel.TokenWillExpire();
            }
        }

        // Hook for the start program: the SDK reports an error code.
        public static void RaiseError(int code)
        {
            instance?.OnError?.Invoke(code, "error " + code);
        }

        // Hook for the start program: the device moves the sound to another route (1 earpiece, 3 speakerphone).
        public static void RouteChanged(AUDIO_ROUTE route)
        {
            if (instance != null)
            {
                instance.speakerphone = route == AUDIO_ROUTE.ROUTE_SPEAKERPHONE;
                instance.OnAudioRouteChanged?.Invoke(route);
            }
        }

        internal static uint[] RemoteUsersOf(string channelId, uint self)
        {
            List<uint> result = new List<uint>();
            if (remoteUsers.TryGetValue(channelId, out HashSet<uint> users))
            {
                foreach (uint uid in users)
                {
                    if (uid != self)
                    {
                        result.Add(uid);
                    }
                }
            }
            return result.ToArray();
        }

        internal bool Alive { get { return !destroyed; } }

        public int JoinChannel(string channelName, string info = "", uint uid = 0)
        {
            return JoinChannel("", channelName, info, uid, new ChannelMediaOptions(true, true, true, true));
        }

        public int JoinChannel(string token, string channelId, string info, uint uid, ChannelMediaOptions options)
        {
            if (state.InChannel)
            {
                return -(int)ERROR_CODE_TYPE.ERR_JOIN_CHANNEL_REJECTED;
            }
            // Joining always succeeds here, with no token or network check. Success fires from a
            // later FrameRunner call, followed by one OnUserJoined per remote user registered
            // through SetRemoteUser. The SDK reports success only after the server accepts the
            // join.
            int generation = state.Begin(channelId, token, uid);
            FrameRunner.Post(() =>
            {
                if (destroyed || generation != state.generation)
                {
                    return;
                }
                state.joined = true;
                OnJoinChannelSuccess?.Invoke(state.channelId, state.uid, (int)state.since.ElapsedMilliseconds);
                foreach (uint remote in RemoteUsersOf(state.channelId, state.uid))
                {
                    OnUserJoined?.Invoke(remote, 0);
                }
            });
            return 0;
        }

        public int LeaveChannel()
        {
            if (!state.InChannel)
            {
                return 0;
            }
            RtcStats stats = state.End();
            FrameRunner.Post(() =>
            {
                if (!destroyed)
                {
                    OnLeaveChannel?.Invoke(stats);
                }
            });
            return 0;
        }

        public int RenewToken(string token)
        {
            if (!state.InChannel)
            {
                return -(int)ERROR_CODE_TYPE.ERR_NOT_READY;
            }
            state.token = token;
            return 0;
        }

        public AgoraChannel CreateChannel(string channelId)
        {
            AgoraChannel channel = new AgoraChannel(this, channelId);
            channels.Add(channel);
            return channel;
        }

        internal void Release(AgoraChannel channel)
        {
            channels.Remove(channel);
        }

        /// <summary>
        /// This call only returns 0, as do the role, audio profile, log filter, parameter,
        /// EnableLocalAudio/Video, EnableVideo and Mute calls below. The SDK applies what each one
        /// names.
        /// </summary>
        public int SetChannelProfile(CHANNEL_PROFILE profile)
        {
            return 0;
        }

        public int SetClientRole(CLIENT_ROLE_TYPE role)
        {
            return 0;
        }

        public int SetAudioProfile(AUDIO_PROFILE_TYPE profile, AUDIO_SCENARIO_TYPE scenario)
        {
            return 0;
        }

        public int SetLogFilter(LOG_FILTER filter)
        {
            return 0;
        }

        public int SetParameters(string parameters)
        {
            return 0;
        }

        public int EnableAudioVolumeIndication(int interval, int smooth, bool report_vad)
        {
            volumeInterval = interval;
            volumeClock = Stopwatch.StartNew();
            return 0;
        }

        public int EnableSoundPositionIndication(bool enabled)
        {
            return 0;
        }

        public bool IsSpeakerphoneEnabled()
        {
            return speakerphone;
        }

        public int SetEnableSpeakerphone(bool enabled)
        {
            if (speakerphone != enabled)
            {
                speakerphone = enabled;
                AUDIO_ROUTE route = enabled ? AUDIO_ROUTE.ROUTE_SPEAKERPHONE : AUDIO_ROUTE.ROUTE_EARPIECE;
                FrameRunner.Post(() =>
                {
                    if (!destroyed)
                    {
                        OnAudioRouteChanged?.Invoke(route);
                    }
                });
            }
            return 0;
        }

        public int SetDefaultAudioRouteToSpeakerphone(bool defaultToSpeaker)
        {
            return 0;
        }

        public int EnableLocalAudio(bool enabled)
        {
            return 0;
        }

        public int EnableLocalVideo(bool enabled)
        {
            return 0;
        }

        public int EnableVideo()
        {
            return 0;
        }

        public int DisableVideo()
        {
            return 0;
        }

        public int EnableVideoObserver()
        {
            return 0;
        }

        public int DisableVideoObserver()
        {
            return 0;
        }

        public int MuteLocalAudioStream(bool mute)
        {
            return 0;
        }

        public int MuteLocalVideoStream(bool mute)
        {
            return 0;
        }

        public int MuteAllRemoteAudioStreams(bool mute)
        {
            return 0;
        }

        public int MuteAllRemoteVideoStreams(bool mute)
        {
            return 0;
        }

        public int MuteRemoteAudioStream(uint uid, bool mute)
        {
            return 0;
        }

        public int MuteRemoteVideoStream(uint uid, bool mute)
        {
            return 0;
        }

        public int AdjustPlaybackSignalVolume(int volume)
        {
            return 0;
        }

        public int AdjustRecordingSignalVolume(int volume)
        {
            return 0;
        }

        public int SetAudioEffectPreset(AUDIO_EFFECT_PRESET preset)
        {
            return 0;
        }

        public int SetLocalVoiceReverb(AUDIO_REVERB_TYPE reverbKey, int value)
        {
            return 0;
        }

        /// <summary>
        /// Only the path is kept, and no file is read or played; the SDK mixes the file into the
        /// stream. Pause, resume and seek here only check that a path is set.
        /// </summary>
        public int StartAudioMixing(string filePath, bool loopback, bool replace, int cycle, int startPos = 0)
        {
            mixingFile = filePath;
            return 0;
        }

        public int StopAudioMixing()
        {
            mixingFile = null;
            return 0;
        }

        public int PauseAudioMixing()
        {
            if (mixingFile == null)
            {
                return -(int)ERROR_CODE_TYPE.ERR_NOT_READY;
            }
            return 0;
        }

        public int ResumeAudioMixing()
        {
            if (mixingFile == null)
            {
                return -(int)ERROR_CODE_TYPE.ERR_NOT_READY;
            }
            return 0;
        }

        public int AdjustAudioMixingVolume(int volume)
        {
            mixingVolume = volume;
            return 0;
        }

        public int GetAudioMixingPlayoutVolume()
        {
            return mixingVolume;
        }

        public int SetAudioMixingPosition(int pos)
        {
            if (mixingFile == null)
            {
                return -(int)ERROR_CODE_TYPE.ERR_NOT_READY;
            }
            return 0;
        }

        public int SetAudioMixingDualMonoMode(AUDIO_MIXING_DUAL_MONO_MODE mode)
        {
            return 0;
        }

        public int SetExternalVideoSource(bool enable, bool useTexture)
        {
            externalVideoSource = enable;
            return 0;
        }

        /// <summary>
        /// The frame is discarded, and the result only reflects whether SetExternalVideoSource
        /// enabled the source. The SDK sends the frame to the channel.
        /// </summary>
        public int PushVideoFrame(ExternalVideoFrame frame)
        {
            return externalVideoSource ? 0 : -(int)ERROR_CODE_TYPE.ERR_NOT_READY;
        }

        public int StopScreenCapture()
        {
            return 0;
        }

        // This machine has one display (0); any window can be captured.
        public int StartScreenCaptureByDisplay(uint displayId)
        {
            return displayId == 0 ? 0 : -(int)ERROR_CODE_TYPE.ERR_INVALID_ARGUMENT;
        }

        public int StartScreenCaptureByWindowId(int windowId)
        {
            return 0;
        }

        public int SetScreenCaptureContentHint(VideoContentHint videoContentHint)
        {
            return 0;
        }

        public int EnableLoopbackRecording(bool enabled, string deviceName)
        {
            return 0;
        }

        public int SetVideoEncoderConfiguration(VideoEncoderConfiguration configuration)
        {
            return 0;
        }

        public int SwitchCamera()
        {
            return 0;
        }

        public AudioEffectManager GetAudioEffectManager()
        {
            return audioEffectManager;
        }

        public AudioRecordingDeviceManager GetAudioRecordingDeviceManager()
        {
            return recordingDeviceManager;
        }

        public AudioPlaybackDeviceManager GetAudioPlaybackDeviceManager()
        {
            return playbackDeviceManager;
        }

        /// <summary>
        /// While joined, this reports one speaker every interval: uid 0 with volume 0 and total 0.
        /// The SDK reports the measured volumes of the local user and the remote speakers.
        /// </summary>
        private void Tick()
        {
            if (volumeInterval <= 0 || !state.joined || volumeClock.ElapsedMilliseconds < volumeInterval)
            {
                return;
            }
            volumeClock.Restart();
            AudioVolumeInfo[] speakers = { new AudioVolumeInfo { uid = 0, volume = 0 } };
            OnVolumeIndication?.Invoke(speakers, speakers.Length, 0);
        }
    }

    public class AgoraChannel
    {
        public ChannelOnJoinChannelSuccessHandler ChannelOnJoinChannelSuccess;
        public ChannelOnReJoinChannelSuccessHandler ChannelOnReJoinChannelSuccess;
        public ChannelOnUserJoinedHandler ChannelOnUserJoined;
        public ChannelOnUserOffLineHandler ChannelOnUserOffLine;
        public ChannelOnLeaveChannelHandler ChannelOnLeaveChannel;
        public ChannelOnTokenPrivilegeWillExpireHandler ChannelOnTokenPrivilegeWillExpire;

        private readonly IRtcEngine engine;
        private readonly string channelId;
        private readonly ChannelState state = new ChannelState();
        private bool released;

        internal AgoraChannel(IRtcEngine engine, string channelId)
        {
            this.engine = engine;
            this.channelId = channelId;
        }

        public int JoinChannel(string token, string info, uint uid, ChannelMediaOptions channelMediaOptions)
        {
            if (state.InChannel)
            {
                return -(int)ERROR_CODE_TYPE.ERR_JOIN_CHANNEL_REJECTED;
            }
            int generation = state.Begin(channelId, token, uid);
            FrameRunner.Post(() =>
            {
                if (!engine.Alive || generation != state.generation)
                {
                    return;
                }
                state.joined = true;
                ChannelOnJoinChannelSuccess?.Invoke(channelId, state.uid, (int)state.since.ElapsedMilliseconds);
                foreach (uint remote in IRtcEngine.RemoteUsersOf(channelId, state.uid))
                {
                    ChannelOnUserJoined?.Invoke(channelId, remote, 0);
                }
            });
            return 0;
        }

        public int LeaveChannel()
        {
            if (!state.InChannel)
            {
                return 0;
            }
            RtcStats stats = state.End();
            FrameRunner.Post(() =>
            {
                if (engine.Alive && !released)
                {
                    ChannelOnLeaveChannel?.Invoke(channelId, stats);
                }
            });
            return 0;
        }

        public string ChannelId()
        {
            return channelId;
        }

        public int ReleaseChannel()
        {
            if (state.InChannel)
            {
                state.End();
            }
            released = true;
            engine.Release(this);
            return 0;
        }

        public int RenewToken(string token)
        {
            if (!state.InChannel)
            {
                return -(int)ERROR_CODE_TYPE.ERR_NOT_READY;
            }
            state.token = token;
            return 0;
        }

        public int SetClientRole(CLIENT_ROLE_TYPE role)
        {
            return 0;
        }

        public int MuteLocalAudioStream(bool mute)
        {
            return 0;
        }

        public int MuteAllRemoteAudioStreams(bool mute)
        {
            return 0;
        }

        internal void TokenWillExpire()
        {
            if (state.joined)
            {
                ChannelOnTokenPrivilegeWillExpire?.Invoke(channelId, state.token);
            }
        }

        internal void RemoteUserChanged(string changedChannel, uint uid, bool joined)
        {
            if (!state.joined || changedChannel != channelId)
            {
                return;
            }
            if (joined)
            {
                ChannelOnUserJoined?.Invoke(channelId, uid, 0);
            }
            else
            {
                ChannelOnUserOffLine?.Invoke(channelId, uid, USER_OFFLINE_REASON.USER_OFFLINE_QUIT);
            }
        }
    }

    public class AudioEffectManager
    {
        /// <summary>
        /// Returns 0 without moving the voice; the SDK pans and attenuates that remote user's
        /// voice.
        /// </summary>
        public int SetRemoteVoicePosition(uint uid, double pan, double gain)
        {
            return 0;
        }
    }

    // The machine's audio devices: a single default device.
    public class AudioRecordingDeviceManager
    {
        private bool created;
        private string deviceId = "default";
        /// <summary>
        /// The volume is fixed at 255, since nothing sets it, and IsAudioRecordingDeviceMute always
        /// answers false. The SDK reads both from the selected recording device.
        /// </summary>
        private int volume = 255;

        public bool CreateAAudioRecordingDeviceManager()
        {
            created = true;
            return true;
        }

        public bool ReleaseAAudioRecordingDeviceManager()
        {
            created = false;
            return true;
        }

        public int GetAudioRecordingDeviceCount()
        {
            return created ? 1 : 0;
        }

        public int GetAudioRecordingDevice(int index, ref string deviceName, ref string deviceId)
        {
            if (!created || index != 0)
            {
                return -(int)ERROR_CODE_TYPE.ERR_NOT_READY;
            }
            deviceName = "Default";
            deviceId = "default";
            return 0;
        }

        /// <summary>
        /// Any id is accepted and only echoed back by GetCurrentRecordingDeviceInfo; the SDK
        /// switches capture to that device.
        /// </summary>
        public int SetAudioRecordingDevice(string deviceId)
        {
            this.deviceId = deviceId;
            return 0;
        }

        public int FollowSystemRecordingDevice(bool enable)
        {
            return 0;
        }

        public int GetCurrentRecordingDeviceInfo(ref string deviceName, ref string deviceId)
        {
            deviceName = "Default";
            deviceId = this.deviceId;
            return 0;
        }

        public int GetAudioRecordingDeviceVolume()
        {
            return volume;
        }

        public bool IsAudioRecordingDeviceMute()
        {
            return false;
        }
    }

    public class AudioPlaybackDeviceManager
    {
        public bool CreateAAudioPlaybackDeviceManager()
        {
            return true;
        }

        public bool ReleaseAAudioPlaybackDeviceManager()
        {
            return true;
        }

        /// <summary>
        /// The count is always 1, even before CreateAAudioPlaybackDeviceManager, and
        /// SetAudioPlaybackDevice and SetAudioPlaybackDeviceVolume change nothing. The SDK lists
        /// the machine's playback devices and applies the chosen device and volume.
        /// </summary>
        public int GetAudioPlaybackDeviceCount()
        {
            return 1;
        }

        public int GetAudioPlaybackDevice(int index, ref string deviceName, ref string deviceId)
        {
            if (index != 0)
            {
                return -(int)ERROR_CODE_TYPE.ERR_NOT_READY;
            }
            deviceName = "Default";
            deviceId = "default";
            return 0;
        }

        public int SetAudioPlaybackDevice(string deviceId)
        {
            return 0;
        }

        public int SetAudioPlaybackDeviceVolume(int volume)
        {
            return 0;
        }
    }

    public class VideoSurface : MonoBehaviour
    {
        /// <summary>
        /// These methods are empty, so no video is drawn. The SDK's VideoSurface renders the given
        /// user's video onto the object's Renderer or RawImage.
        /// </summary>
        public void SetForUser(uint uid)
        {
        }

        public void SetEnable(bool enable)
        {
        }

        public void SetVideoSurfaceType(AgoraVideoSurfaceType type)
        {
        }

        public void SetGameFps(uint fps)
        {
        }
    }
}
