/*
 * Wraps one Android MediaPlayer for a local audio file. The player is built and prepared on the
 * first Play or skip call, then reused until Stop, Reset or Dispose releases it and clears the
 * field. Play resumes an existing player without looking at the path it is given, so switching
 * files needs Stop or Reset first. The position and playing-state properties fall back to 0 or
 * false when no player exists.
 */
using Android.Media;
using Java.Lang;
using System;
using System.Threading.Tasks;

namespace Mobile.UI.Common.Audio
{
    public class AudioPlayer : IAudioPlayer, IDisposable
    {
        private MediaPlayer _player;

        public AudioPlayer()
        {
        }

        public bool IsPlaying => _player?.IsPlaying == true;

        public double CurrentPositionMilliseconds => _player?.CurrentPosition ?? 0;

        public Task Play(string filePath)
        {
            if (_player is not null)
            {
                _player.Start();
                return Task.CompletedTask;
            }

            EnsurePlayerIsBuilt(filePath);
            _player.Start();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Needs a player already built by Play or a skip call.
        /// </summary>
        public Task Pause()
        {
            _player.Pause();
            return Task.CompletedTask;
        }

        public Task Stop()
        {
            _player?.Stop();
            DisposePlayer();
            return Task.CompletedTask;
        }

        public void SkipForward(string filePath, int milliseconds)
        {
            EnsurePlayerIsBuilt(filePath);

            int position = _player.CurrentPosition;
            int duration = _player.Duration;

            // Clamps to the track end: at 58000 of 60000 ms, skipping 5000 seeks to 60000 rather
            // than 63000.
            _player.SeekTo(((position + milliseconds) <= duration) ? (position + milliseconds) : duration);
        }

        public void SkipBack(string filePath, int milliseconds)
        {
            EnsurePlayerIsBuilt(filePath);

            var position= _player.CurrentPosition;
            // Clamps at the start: at 3000 ms, skipping back 5000 seeks to 0 rather than -2000.
            _player.SeekTo(position>= milliseconds?(position- milliseconds):0);
        }

        public Task Reset()
        {
            DisposePlayer();
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            DisposePlayer();
        }

        private void DisposePlayer()
        {
            // Release frees the native player before the managed wrapper is disposed; nulling the
            // field lets the next Play build a fresh one.
            _player?.Release();
            _player?.Dispose();
            _player = null;
        }

        private void EnsurePlayerIsBuilt(string filePath)
        {
            if (_player is not null)
            {
                return;
            }

            try
            {
                _player = new MediaPlayer();
                _player.SetDataSource(filePath);

                // API 26 and up get media/music audio attributes, and 24–25 get the older music
                // stream type. Below 24, neither is set.
                if (OperatingSystem.IsAndroidVersionAtLeast(26))
                {
                    var audioAttributes = new AudioAttributes.Builder()
                                                              .SetUsage(AudioUsageKind.Media)
                                                              .SetContentType(AudioContentType.Music)
                                                              .Build();
                    _player.SetAudioAttributes(audioAttributes);
                }
                else if (OperatingSystem.IsAndroidVersionAtLeast(24))
                {
                    _player.SetAudioStreamType(Android.Media.Stream.Music);
                }

                _player.SetAuxEffectSendLevel(1f);
                _player.SetVolume(1f, 1f);
                // Prepare is synchronous, so the first Play or skip waits until the file is ready.
                _player.Prepare();
            }
            catch (System.Exception ex)
            {
                // The half-built player is released so the field stays null and a later call can
                // retry the build.
                DisposePlayer();
                throw new System.Exception("Unable to Prepare Player", ex);
            }
        }
    }
}
