// Stand-in for the Windows platform that hosts the MAUI app (no MAUI workload or screen here).
// It does the platform's part: sets IPlatformApplication.Current, builds the app through
// MauiProgram.CreateMauiApp(), opens its window and runs it on one UI thread with a
// SynchronizationContext. It supplies the Essentials parts the app calls (the app-data folder,
// a file dialog), and takes typed commands in place of the screen and the mouse:
//   show | set NAME VALUE | click NAME-or-TEXT | wait SECONDS | quit
using System.Collections.Concurrent;
using System.Reflection;
using Microsoft.Maui.Dispatching;

namespace SyleLia.WindowsPlatform
{
    public class Program : SynchronizationContext, IPlatformApplication, IDispatcherProvider, IDispatcher, IFileSystem, IFilePicker
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly Thread _uiThread;
        private TaskCompletionSource<string> _pick;
        private Page _page;

        public IServiceProvider Services { get; private set; }

        public IApplication Application { get; private set; }

        public static void Main(string[] args)
        {
            new Program().Run();
        }

        private Program()
        {
            _uiThread = new Thread(() =>
            {
                SetSynchronizationContext(this);
                foreach (var action in _queue.GetConsumingEnumerable())
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Unhandled: " + ex);
                    }
                }
            }) { IsBackground = true };
            _uiThread.Start();
        }

        private void Run()
        {
            Invoke(() =>
            {
                IPlatformApplication.Current = this;
                DispatcherProvider.SetCurrent(this);
                typeof(FileSystem).GetMethod("SetCurrent", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { this });
                typeof(FilePicker).GetMethod("SetDefault", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { this });
                Services = MauiProgram.CreateMauiApp().Services;
                Application = Services.GetRequiredService<IApplication>();
                var window = (Window)Application.CreateWindow(new ActivationState(new MauiContext(Services)));
                _page = ((NavigationPage)window.Page).CurrentPage;
            });

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var pick = Interlocked.Exchange(ref _pick, null);
                if (pick != null)
                {
                    pick.SetResult(line);
                    continue;
                }

                var verb = line.Split(' ')[0];
                var rest = line.Substring(verb.Length).Trim();
                if (verb == "quit")
                    break;
                else if (verb == "wait")
                    Thread.Sleep(TimeSpan.FromSeconds(double.Parse(rest, System.Globalization.CultureInfo.InvariantCulture)));
                else if (verb == "show")
                    Invoke(Show);
                else if (verb == "click")
                    Invoke(() => Find<Button>(rest).SendClicked());
                else if (verb == "set")
                    Invoke(() => Set(rest.Split(' ')[0], rest.Substring(rest.Split(' ')[0].Length).Trim()));
                else if (verb != "")
                    Console.WriteLine("Commands: show | set NAME VALUE | click NAME-or-TEXT | wait SECONDS | quit");
            }
        }

        private void Invoke(Action action)
        {
            using var done = new ManualResetEventSlim();
            _queue.Add(action);
            _queue.Add(done.Set);
            done.Wait();
        }

        private IEnumerable<(Element Element, string Name)> Visible()
        {
            var names = _page.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                .Where(f => f.GetValue(_page) is Element)
                .ToDictionary(f => f.GetValue(_page), f => f.Name);
            var stack = new Stack<Element>(new[] { _page });
            while (stack.Count > 0)
            {
                var element = stack.Pop();
                if (element is VisualElement visual && !visual.IsVisible)
                    continue;
                yield return (element, names.GetValueOrDefault(element));
                foreach (var child in ((IVisualTreeElement)element).GetVisualChildren().Reverse())
                    stack.Push((Element)child);
            }
        }

        private void Show()
        {
            Console.WriteLine("== " + _page.Title + " ==");
            foreach (var (element, name) in Visible())
            {
                var value = element switch
                {
                    Label label => label.Text,
                    Entry entry => entry.Text ?? "",
                    DatePicker picker => picker.Date?.ToString("yyyy-MM-dd"),
                    ProgressBar bar => bar.Progress.ToString("0.##"),
                    Button button => button.Text + (button.IsEnabled ? "" : " [disabled]"),
                    _ => null
                };
                if (element is View && value != null)
                    Console.WriteLine($"{element.GetType().Name} {name}: {value}".Replace(" :", ":"));
            }
        }

        private T Find<T>(string nameOrText) where T : Element
        {
            return Visible().Where(v => v.Name == nameOrText || (v.Element as Button)?.Text == nameOrText)
                .Select(v => v.Element).OfType<T>().FirstOrDefault()
                ?? throw new ArgumentException($"No visible {typeof(T).Name} '{nameOrText}'");
        }

        private void Set(string name, string value)
        {
            if (Find<View>(name) is DatePicker picker)
                picker.Date = DateTime.Parse(value);
            else
                Find<Entry>(name).Text = value;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            _queue.Add(() => d(state));
        }

        public IDispatcher GetForCurrentThread()
        {
            return Thread.CurrentThread == _uiThread ? this : null;
        }

        public bool IsDispatchRequired => Thread.CurrentThread != _uiThread;

        public bool Dispatch(Action action)
        {
            _queue.Add(action);
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => _queue.Add(action));
            return true;
        }

        public IDispatcherTimer CreateTimer()
        {
            throw new NotSupportedException();
        }

        public string AppDataDirectory => Directory.CreateDirectory(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "SyleLia")).FullName;

        public string CacheDirectory => Path.GetTempPath();

        /// <summary>
        /// Always throws, while MAUI opens a file bundled with the app.
        /// </summary>
        public Task<Stream> OpenAppPackageFileAsync(string filename)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Always false, while MAUI reports true for a file bundled with the app.
        /// </summary>
        public Task<bool> AppPackageFileExistsAsync(string filename)
        {
            return Task.FromResult(false);
        }

        /// <summary>
        /// Takes the next console line as the path and ignores options.FileTypes, while the
        /// platform picker offers only files of those types; so any path comes back here, and an
        /// empty line gives null, as a cancel does in MAUI.
        /// </summary>
        public async Task<FileResult> PickAsync(PickOptions options)
        {
            Console.WriteLine($"{options?.PickerTitle}: enter a path (empty cancels)");
            var pick = new TaskCompletionSource<string>();
            _pick = pick;
            var path = await pick.Task;
            return path == "" ? null : new FileResult(path);
        }

        /// <summary>
        /// Always throws, while MAUI lets the user pick several files.
        /// </summary>
        public Task<IEnumerable<FileResult>> PickMultipleAsync(PickOptions options)
        {
            throw new NotSupportedException();
        }
    }
}
