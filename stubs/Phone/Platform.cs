// Stand-in for the Xamarin.Forms platform of a phone, which no registry here serves: the services
// Forms asks the platform for, the app's storage (Application.Properties in a file) and the
// speaker, which writes each tone to a numbered WAV file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin_Layouts;

namespace StandInPhone
{
    class PlatformServices : IPlatformServices
    {
        readonly UiThread ui;

        public PlatformServices(UiThread _ui)
        {
            ui = _ui;
        }

        public bool IsInvokeRequired => !ui.IsCurrent;
        /// <summary>
        /// Always Light, unlike a device, which reports its own theme setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action _action) => ui.Post(_ => _action(), null);
        /// <summary>
        /// This ticker never ticks, so animations driven by the Forms Ticker do not advance, unlike
        /// on a device.
        /// </summary>
        public Ticker CreateTicker() => new NoTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string _input) => GetMD5Hash(_input);
        public string GetMD5Hash(string _input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(_input))).ToLowerInvariant();
        /// <summary>
        /// Every named size is 14, whatever the size or element type, unlike Android, which gives
        /// each named size its own value.
        /// </summary>
        public double GetNamedSize(NamedSize _size, Type _targetElementType, bool _useOldSizes) => 14;
        public Color GetNamedColor(string _name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri _uri, CancellationToken _cancellationToken) => throw new NotSupportedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri _uri) => throw new NotSupportedException();
        /// <summary>
        /// Every view measures 100 by 40 whatever the constraints, where a device measures its
        /// native control.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement _view, double _widthConstraint, double _heightConstraint) => new SizeRequest(new Size(100, 40));
        /// <summary>
        /// Does nothing, so the app keeps running after a quit request.
        /// </summary>
        public void QuitApplication() { }

        public void StartTimer(TimeSpan _interval, Func<bool> _callback)
        {
            Timer timer = null;
            timer = new Timer(_ => ui.Post(__ => { if (!_callback()) timer.Dispose(); }, null), null, _interval, _interval);
        }

        class NoTicker : Ticker
        {
            protected override void EnableTimer() { }
            protected override void DisableTimer() { }
        }
    }

    /// <summary>
    /// A phone held upright.
    /// </summary>
    class PhoneInfo : DeviceInfo
    {
        public PhoneInfo()
        {
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// No system styles or other platform resources are provided.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>
    /// Application.Properties, kept in properties.xml in the data folder.
    /// </summary>
    class Storage : IDeserializer
    {
        readonly string file;
        readonly DataContractSerializer serializer = new DataContractSerializer(typeof(Dictionary<string, object>));

        public Storage(string _dataDir)
        {
            file = Path.Combine(_dataDir, "properties.xml");
        }

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            if (!File.Exists(file))
            {
                return Task.FromResult<IDictionary<string, object>>(null);
            }
            using (var stream = File.OpenRead(file))
            {
                return Task.FromResult((IDictionary<string, object>)serializer.ReadObject(stream));
            }
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> _properties)
        {
            using (var stream = File.Create(file))
            {
                serializer.WriteObject(stream, new Dictionary<string, object>(_properties));
            }
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// The speaker: each tone becomes sound-N.wav (mono, 16-bit PCM) in the data folder.
    /// </summary>
    class Speaker : ISpeaker
    {
        readonly string dataDir;

        public List<string> Played { get; } = new List<string>();

        public Speaker(string _dataDir)
        {
            dataDir = _dataDir;
        }

        /// <summary>
        /// Nothing sounds: the samples become the next sound-N.wav, and Played records the file's
        /// length, e.g. 800 samples at 8000 Hz give 100 ms.
        /// </summary>
        public void Play(short[] _samples, int _sampleRate)
        {
            string name = "sound-" + (Directory.GetFiles(dataDir, "sound-*.wav").Length + 1) + ".wav";
            using (var writer = new BinaryWriter(File.Create(Path.Combine(dataDir, name))))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(36 + _samples.Length * 2);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(_sampleRate);
                writer.Write(_sampleRate * 2);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(_samples.Length * 2);
                foreach (short sample in _samples)
                {
                    writer.Write(sample);
                }
            }
            Played.Add(name + " (" + _samples.Length * 1000 / _sampleRate + " ms)");
        }
    }

    /// <summary>
    /// The phone's one UI thread: continuations and BeginInvokeOnMainThread queue here, and
    /// async void handlers are counted while they run.
    /// </summary>
    class UiThread : SynchronizationContext
    {
        readonly Queue<(SendOrPostCallback, object)> queue = new Queue<(SendOrPostCallback, object)>();
        int running;

        public Thread Thread { get; set; } = Thread.CurrentThread;
        public bool IsCurrent => Thread.CurrentThread == Thread;
        public int Running => Volatile.Read(ref running);

        public override void Post(SendOrPostCallback _callback, object _state)
        {
            lock (queue)
            {
                queue.Enqueue((_callback, _state));
                Monitor.PulseAll(queue);
            }
        }

        public override void OperationStarted() => Interlocked.Increment(ref running);

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref running);
            Post(_ => { }, null);
        }

        /// <summary>
        /// Takes the next queued callback, waiting up to _wait for one.
        /// </summary>
        public bool TryTake(TimeSpan _wait, out (SendOrPostCallback, object) _item)
        {
            lock (queue)
            {
                if (queue.Count == 0)
                {
                    Monitor.Wait(queue, _wait);
                }
                return queue.TryDequeue(out _item);
            }
        }
    }
}
