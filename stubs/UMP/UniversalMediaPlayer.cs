// Stand-in for Universal Media Player (UMP): a player component whose events come on the frame runner; no decoding, frames are blank.
using System;
using UnityEngine;

namespace UMP
{
    public class PlayerManagerEvents
    {
        public event Action<Texture2D> PlayerImageReadyListener;
        public event Action<int, int> PlayerPreparedListener;
        public event Action<float> PlayerPositionChangedListener;

        internal void ImageReady(Texture2D texture)
        {
            PlayerImageReadyListener?.Invoke(texture);
        }

        internal void Prepared(int width, int height)
        {
            PlayerPreparedListener?.Invoke(width, height);
        }

        internal void PositionChanged(float position)
        {
            PlayerPositionChangedListener?.Invoke(position);
        }
    }

    public class UniversalMediaPlayer : MonoBehaviour
    {
        // Nothing is decoded here, so a prepared medium reports this frame size.
        private const int MediaWidth = 1920;
        private const int MediaHeight = 1080;

        private readonly PlayerManagerEvents eventManager = new PlayerManagerEvents();
        private string path;
        private bool preparing;
        private Texture2D videoTexture;

        public PlayerManagerEvents EventManager { get { return eventManager; } }
        /// <summary>
        /// Volume and Loop are only stored, since nothing plays here; UMP applies them to the sound
        /// and to the end of playback.
        /// </summary>
        public float Volume { get; set; }
        public bool Loop { get; set; }
        public bool IsReady { get; private set; }
        public bool IsPlaying { get; private set; }
        public float Position { get; private set; }
        public int VideoWidth { get { return IsReady ? MediaWidth : 0; } }
        public int VideoHeight { get { return IsReady ? MediaHeight : 0; } }

        public string Path
        {
            get { return path; }
            set
            {
                path = value;
                IsReady = false;
                preparing = false;
                Position = 0f;
            }
        }

        public void Prepare()
        {
            if (IsReady || preparing || string.IsNullOrEmpty(path))
            {
                return;
            }
            preparing = true;
            string preparedPath = path;
            FrameRunner.Post(() =>
            {
                if (!preparing || preparedPath != path)
                {
                    return;
                }
                preparing = false;
                IsReady = true;
                eventManager.Prepared(MediaWidth, MediaHeight);
            });
        }

        public void Play()
        {
            if (string.IsNullOrEmpty(path) || IsPlaying)
            {
                return;
            }
            IsPlaying = true;
            Prepare();
            FrameRunner.Post(() =>
            {
                if (!IsPlaying)
                {
                    return;
                }
                if (videoTexture == null)
                {
                    videoTexture = new Texture2D(MediaWidth, MediaHeight);
                }
                eventManager.ImageReady(videoTexture);
                // Position never advances here, so this reports 0 once; in UMP the position moves
                // with playback and this event fires as it changes.
                eventManager.PositionChanged(Position);
            });
        }

        public void Stop()
        {
            IsPlaying = false;
            IsReady = false;
            preparing = false;
            Position = 0f;
            if (videoTexture != null)
            {
                videoTexture = new Texture2D(videoTexture.width, videoTexture.height);
                eventManager.ImageReady(videoTexture);
            }
        }
    }
}
