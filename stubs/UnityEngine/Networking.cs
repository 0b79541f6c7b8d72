// Stands in for Unity's UnityEngine.Networking web requests, as far as loading an Ogg Vorbis clip from a
// file:/// url: the request completes on a later frame, decoding the file with NVorbis.
using System;
using System.IO;
using NVorbis;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public Result result { get; private set; }
        public string error { get; private set; }
        public string url { get; set; }
        public DownloadHandler downloadHandler { get; set; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            return new UnityWebRequestAsyncOperation(this, Time.frameCount);
        }

        // Stand-in only: reads the file the url names and hands it to the download handler.
        internal void Complete()
        {
            string path = url.StartsWith("file:///") ? url.Substring(8) : url;
            if (!Path.IsPathRooted(path))
            {
                path = "/" + path;
            }
            if (!File.Exists(path))
            {
                result = Result.ConnectionError;
                error = "Cannot connect to destination host";
                return;
            }
            error = downloadHandler?.Receive(path);
            result = error == null ? Result.Success : Result.DataProcessingError;
        }

        public void Dispose()
        {
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        private readonly UnityWebRequest _request;
        private readonly int _sentFrame;
        private bool _done;

        internal UnityWebRequestAsyncOperation(UnityWebRequest request, int sentFrame)
        {
            _request = request;
            _sentFrame = sentFrame;
        }

        /// <summary>
        /// The request completes only when this getter is read on a frame after the one it was sent
        /// on. Until something polls isDone, result, error and the clip stay unset, unlike Unity,
        /// where the request goes on by itself.
        /// </summary>
        public override bool isDone
        {
            get
            {
                if (!_done && Time.frameCount > _sentFrame)
                {
                    _done = true;
                    _request.Complete();
                }
                return _done;
            }
        }
    }

    public class DownloadHandler
    {
        // Stand-in only: takes the downloaded file; returns an error text, or null on success.
        internal virtual string Receive(string path)
        {
            return null;
        }
    }

    public class DownloadHandlerAudioClip : DownloadHandler
    {
        private AudioClip _clip;

        /// <summary>
        /// Both arguments are ignored, and Receive always decodes the file as Ogg Vorbis, unlike
        /// Unity, which decodes according to the audio type given.
        /// </summary>
        public DownloadHandlerAudioClip(string url, AudioType audioType)
        {
        }

        internal override string Receive(string path)
        {
            try
            {
                using (VorbisReader reader = new VorbisReader(path))
                {
                    int channels = reader.Channels;
                    float[] data = new float[reader.TotalSamples * channels];
                    int read = 0;
                    int n;
                    while (read < data.Length && (n = reader.ReadSamples(data, read, data.Length - read)) > 0)
                    {
                        read += n;
                    }
                    _clip = AudioClip.Create(Path.GetFileNameWithoutExtension(path), read / channels, channels, reader.SampleRate, false);
                    _clip.SetData(data, 0);
                }
                return null;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        public static AudioClip GetContent(UnityWebRequest www)
        {
            return (www.downloadHandler as DownloadHandlerAudioClip)?._clip;
        }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
        {
            return new UnityWebRequest { url = uri, downloadHandler = new DownloadHandlerAudioClip(uri, audioType) };
        }
    }
}
