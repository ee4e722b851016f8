// Stand-in for the Tencent GME SDK (TencentMobileGaming): context, room and audio control; room results arrive on Poll().
using System;
using System.Collections.Generic;

namespace TencentMobileGaming
{
    public class QAVError
    {
        public const int OK = 0;
        public const int ERR_INVALID_ARGUMENT = 1004;
        public const int ERR_CONTEXT_NOT_START = 1101;
    }

    public enum ITMGRoomType
    {
        ITMG_ROOM_TYPE_FLUENCY = 1,
        ITMG_ROOM_TYPE_STANDARD = 2,
        ITMG_ROOM_TYPE_HIGHQUALITY = 3
    }

    public enum ITMGRangeAudioMode
    {
        ITMG_RANGE_AUDIO_MODE_WORLD = 0,
        ITMG_RANGE_AUDIO_MODE_TEAM = 1
    }

    public delegate void QAVEnterRoomComplete(int result, string error_info);

    public class ITMGContext
    {
        private static ITMGContext instance;

        public event QAVEnterRoomComplete OnEnterRoomCompleteEvent;

        private readonly ITMGAudioCtrl audioCtrl = new ITMGAudioCtrl();
        private readonly Queue<Action> pending = new Queue<Action>();
        private string appId;

        public static ITMGContext GetInstance()
        {
            if (instance == null)
            {
                instance = new ITMGContext();
            }
            return instance;
        }

        public int Init(string sdkAppId, string openId)
        {
            if (string.IsNullOrEmpty(sdkAppId) || string.IsNullOrEmpty(openId))
            {
                return QAVError.ERR_INVALID_ARGUMENT;
            }
            appId = sdkAppId;
            return QAVError.OK;
        }

        public int Uninit()
        {
            appId = null;
            pending.Clear();
            audioCtrl.Reset();
            return QAVError.OK;
        }

        public int SetRangeAudioTeamID(int teamId)
        {
            // The team id and range mode are ignored here, whereas GME uses them to decide whom a
            // player hears in range voice.
            return QAVError.OK;
        }

        public int SetRangeAudioMode(ITMGRangeAudioMode mode)
        {
            return QAVError.OK;
        }

        public int EnterRoom(string roomID, ITMGRoomType roomType, byte[] authBuffer)
        {
            if (appId == null)
            {
                return QAVError.ERR_CONTEXT_NOT_START;
            }
            if (string.IsNullOrEmpty(roomID) || authBuffer == null || authBuffer.Length == 0)
            {
                return QAVError.ERR_INVALID_ARGUMENT;
            }
            pending.Enqueue(() =>
            {
                // Every accepted entry succeeds here on the next Poll, and the auth buffer is
                // checked only for being non-empty. Real GME has its server verify the buffer and
                // can report a failed entry.
                OnEnterRoomCompleteEvent?.Invoke(QAVError.OK, "");
            });
            return QAVError.OK;
        }

        public int ExitRoom()
        {
            pending.Clear();
            audioCtrl.Reset();
            return QAVError.OK;
        }

        public int Poll()
        {
            while (pending.Count > 0)
            {
                pending.Dequeue()();
            }
            return QAVError.OK;
        }

        public ITMGAudioCtrl GetAudioCtrl()
        {
            return audioCtrl;
        }
    }

    public class ITMGAudioCtrl
    {
        private bool captureDevice;
        private bool playDevice;
        private bool audioSend;
        private bool audioRecv;

        internal void Reset()
        {
            captureDevice = false;
            playDevice = false;
            audioSend = false;
            audioRecv = false;
        }

        public int EnableMic(bool enabled)
        {
            captureDevice = enabled;
            audioSend = enabled;
            return QAVError.OK;
        }

        public int GetMicState()
        {
            return captureDevice && audioSend ? 1 : 0;
        }

        public int EnableSpeaker(bool enabled)
        {
            playDevice = enabled;
            audioRecv = enabled;
            return QAVError.OK;
        }

        public int GetSpeakerState()
        {
            return playDevice && audioRecv ? 1 : 0;
        }

        public int EnableAudioCaptureDevice(bool enabled)
        {
            captureDevice = enabled;
            return QAVError.OK;
        }

        public bool IsAudioCaptureDeviceEnabled()
        {
            return captureDevice;
        }

        public int EnableAudioPlayDevice(bool enabled)
        {
            playDevice = enabled;
            return QAVError.OK;
        }

        public bool IsAudioPlayDeviceEnabled()
        {
            return playDevice;
        }

        public int EnableAudioSend(bool enabled)
        {
            audioSend = enabled;
            return QAVError.OK;
        }

        public int EnableLoopBack(bool enabled)
        {
            // Loopback and mic volume are ignored here, whereas GME plays the local voice back and
            // changes the capture volume.
            return QAVError.OK;
        }

        public int SetMicVolume(int volume)
        {
            return QAVError.OK;
        }

        // No sound is captured here, so the level of the local voice is silence.
        public int GetMicLevel()
        {
            return 0;
        }
    }
}
