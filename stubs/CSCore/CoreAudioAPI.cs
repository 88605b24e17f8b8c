// Stand-in for CSCore's Windows Core Audio API wrappers (namespace CSCore.CoreAudioAPI), only the
// members TelvoZo calls (NavigationViewWindow.SetAudioMixerNameAndIcon). There is no Windows audio
// service to talk to, so the session enumerator yields no sessions and nothing gets renamed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace CSCore.CoreAudioAPI
{
    public enum DataFlow { Render }

    public enum Role { Multimedia }

    public class MMDevice
    {
    }

    public class MMDeviceEnumerator : IDisposable
    {
        public MMDevice GetDefaultAudioEndpoint(DataFlow dataFlow, Role role)
        {
            return new MMDevice();
        }

        public void Dispose() { }
    }

    public class AudioSessionManager2
    {
        public static AudioSessionManager2 FromMMDevice(MMDevice device)
        {
            return new AudioSessionManager2();
        }

        public AudioSessionEnumerator GetSessionEnumerator()
        {
            return new AudioSessionEnumerator();
        }
    }

    public class AudioSessionEnumerator : IEnumerable<AudioSessionControl>, IDisposable
    {
        readonly List<AudioSessionControl> sessions = new List<AudioSessionControl>();

        public IEnumerator<AudioSessionControl> GetEnumerator() => sessions.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose() { }
    }

    public class AudioSessionControl
    {
        public string DisplayName { get; set; }
        public string IconPath { get; set; }

        /// <summary>This session as T; throws InvalidCastException when it is not one.</summary>
        public T QueryInterface<T>() where T : AudioSessionControl
        {
            return (T)this;
        }
    }

    public class AudioSessionControl2 : AudioSessionControl, IDisposable
    {
        public Process Process { get; }

        public void Dispose() { }
    }
}
