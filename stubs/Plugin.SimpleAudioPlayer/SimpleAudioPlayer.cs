// Stand-in for Plugin.SimpleAudioPlayer (not served by NuGet here). There is no speaker on this
// machine: playing writes "Sound: <file>" to the console instead.
using System;
using System.IO;

namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer : IDisposable
    {
        bool Load(string fileName);

        void Play();
    }

    public static class CrossSimpleAudioPlayer
    {
        public static ISimpleAudioPlayer CreateSimpleAudioPlayer() => new ConsoleAudioPlayer();

        private class ConsoleAudioPlayer : ISimpleAudioPlayer
        {
            private string _fileName;

            /// <summary>
            /// Loads a sound shipped beside the program; false when there is no such file.
            /// </summary>
            public bool Load(string fileName)
            {
                _fileName = File.Exists(Path.Combine(AppContext.BaseDirectory, fileName)) ? fileName : null;
                return _fileName != null;
            }

            public void Play()
            {
                if (_fileName != null)
                {
                    Console.WriteLine("Sound: " + _fileName);
                }
            }

            public void Dispose()
            {
                _fileName = null;
            }
        }
    }
}
