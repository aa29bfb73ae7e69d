// Stand-in for the phone's host: the headless Xamarin.Forms platform (no renderer runs here).
// A single UI thread with its SynchronizationContext, the platform services Xamarin.Forms asks for,
// and the head's IDispositivo/IAplicacao implementations.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IxvoZa.Core;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace IxvoZa.Host
{
    // The UI loop: one thread runs the posted work in order; async/await continuations come back here.
    public class LacoUI : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback f, object e)> fila = new();
        readonly Thread thread;
        int pendentes;

        public List<Exception> erros { get; } = new();
        public Action aposPasso;

        public LacoUI()
        {
            thread = new Thread(Rodar) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        public bool NaThread => Thread.CurrentThread == thread;
        public bool Ocioso => pendentes == 0;
        // When work was last posted from another thread (an await's continuation coming back).
        public long ultimoPostExterno;
        // A step is running and its thread waits (Sleep, a task's result): what it waits for comes back without a post.
        public bool Bloqueado => emPasso && (thread.ThreadState & ThreadState.WaitSleepJoin) != 0;
        volatile bool emPasso;

        void Rodar()
        {
            SetSynchronizationContext(this);
            foreach (var (f, e) in fila.GetConsumingEnumerable())
            {
                try { emPasso = true; f(e); aposPasso?.Invoke(); }
                catch (Exception ex) { lock (erros) erros.Add(ex); Console.Error.WriteLine("[UI] " + ex); }
                finally { emPasso = false; Interlocked.Decrement(ref pendentes); }
            }
        }

        public override void Post(SendOrPostCallback f, object e)
        {
            Interlocked.Increment(ref pendentes);
            if (!NaThread) Volatile.Write(ref ultimoPostExterno, System.Diagnostics.Stopwatch.GetTimestamp());
            try { fila.Add((f, e)); }
            catch (InvalidOperationException) { Interlocked.Decrement(ref pendentes); } // loop stopped
        }

        public override void Send(SendOrPostCallback f, object e)
        {
            if (NaThread) f(e); else Executar(() => { f(e); return 0; });
        }

        public override SynchronizationContext CreateCopy() => this;

        public T Executar<T>(Func<T> f)
        {
            if (NaThread) return f();
            var r = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(_ => { try { r.SetResult(f()); } catch (Exception ex) { r.SetException(ex); } }, null);
            return r.Task.GetAwaiter().GetResult();
        }

        public void Parar() => fila.CompleteAdding();
    }

    public class Plataforma : IPlatformServices
    {
        readonly LacoUI laco;

        public Plataforma(LacoUI laco) => this.laco = laco;

        public bool IsInvokeRequired => !laco.NaThread;
        public string RuntimePlatform => Device.Android;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => laco.Post(_ => action(), null);

        public Assembly[] GetAssemblies() =>
            AppDomain.CurrentDomain.GetAssemblies().Append(typeof(Xamarin.Forms.Xaml.Extensions).Assembly).Distinct().ToArray();

        // Android's sizes in sp.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22,
            NamedSize.Body => 16, NamedSize.Caption => 12, NamedSize.Header => 96, NamedSize.Title => 24, NamedSize.Subtitle => 16,
            _ => 14
        };

        public void StartTimer(TimeSpan interval, Func<bool> callback) =>
            laco.Post(async _ => { do await Task.Delay(interval); while (callback()); }, null);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        public string GetHash(string input) => GetMD5Hash(input);

        public Ticker CreateTicker() => throw new NotSupportedException();
        public Color GetNamedColor(string name) => throw new NotSupportedException();
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) => throw new NotSupportedException();
        public void QuitApplication() => throw new NotSupportedException();
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
    }

    public class RecursosSistema : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    public class Dispositivo : IDispositivo
    {
        readonly Action fechar;

        public Dispositivo(Action fechar) => this.fechar = fechar;

        // The same on one machine, like a phone's Android id.
        public string id => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(Environment.MachineName)))[..16].ToLowerInvariant();

        public void FecharApp() => fechar();
    }

    public class Aplicacao : IAplicacao
    {
        // The app's version: that of the assembly holding its Application class.
        public string versao => Application.Current.GetType().Assembly.GetName().Version.ToString();
    }
}
