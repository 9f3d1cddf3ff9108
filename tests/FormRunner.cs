using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Blt_Tof_Api_Ext;
using EvdeLix.Properties;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvdeLix.Tests
{
    /// <summary>
    /// Starts the visualizer as Program does (its window configuration, the API connected to the
    /// simulated camera), runs the window on a UI thread of its own and drives it as a user does.
    /// </summary>
    public class FormRunner : IDisposable
    {
        const BindingFlags ANY = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        public EvdeLixForm form;
        public BltTofApiExt api;
        public Thread uiThread;
        IAsyncResult pending_;

        /// <summary>
        /// Starts with the settings at their defaults.
        /// </summary>
        public FormRunner(params string[] args) : this(true, args)
        {
        }

        public FormRunner(bool resetSettings, params string[] args)
        {
            Settings.Default.Reload();
            if (resetSettings)
            {
                // Mono resets only the settings that are loaded: reading one loads them all.
                GC.KeepAlive(Settings.Default.ApplicationVersion);
                Settings.Default.Reset();
            }
            WindowConfig windowConfig = Program.createWindowConfig(args);
            api = windowConfig.bltTofApiExt;
            var shown = new ManualResetEvent(false);
            uiThread = new Thread(() =>
            {
                form = new EvdeLixForm(windowConfig);
                form.Shown += (s, e) => shown.Set();
                Application.Run(form);
            });
            uiThread.SetApartmentState(ApartmentState.STA);
            uiThread.IsBackground = true;
            uiThread.Start();
            Assert.True(shown.WaitOne(20000), "the window did not open");
        }

        /// <summary>
        /// Runs a function on the UI thread; fails if the UI thread does not answer within 20 s.
        /// </summary>
        public T ui<T>(Func<T> function)
        {
            if (!form.InvokeRequired)
            {
                return function();
            }
            IAsyncResult result = form.BeginInvoke(function);
            Assert.True(result.AsyncWaitHandle.WaitOne(20000), "the UI thread does not answer");
            return (T)form.EndInvoke(result);
        }

        public void ui(Action action)
        {
            ui(() => { action(); return 0; });
        }

        /// <summary>
        /// A control or field of the form, by name.
        /// </summary>
        public T get<T>(string name)
        {
            return (T)typeof(EvdeLixForm).GetField(name, ANY).GetValue(form);
        }

        public void set(string name, object value)
        {
            typeof(EvdeLixForm).GetField(name, ANY).SetValue(form, value);
        }

        /// <summary>
        /// Calls a handler of the form on the UI thread, as the window's event would.
        /// </summary>
        public void call(string method, params object[] args)
        {
            ui(() => typeof(EvdeLixForm).GetMethod(method, ANY).Invoke(form, args));
        }

        /// <summary>
        /// Calls a handler without waiting for it, for one that opens a modal dialog.
        /// </summary>
        public void beginCall(string method, params object[] args)
        {
            begin(() => typeof(EvdeLixForm).GetMethod(method, ANY).Invoke(form, args));
        }

        public string text(string control)
        {
            return ui(() => get<Control>(control).Text);
        }

        /// <summary>
        /// Waits until the condition, checked on the UI thread, holds.
        /// </summary>
        public void waitFor(Func<bool> condition, string what, int seconds = 10)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!ui(condition))
            {
                Assert.True(DateTime.Now < end, "timed out waiting for " + what);
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Waits until both pictures show an image.
        /// </summary>
        public void waitForImages()
        {
            waitFor(() => get<PictureBox>("pbImagePic0").Image != null && get<PictureBox>("pbImagePic1").Image != null, "both images");
        }

        /// <summary>
        /// Starts an action that opens a modal dialog; the dialog is handled by closeDialog.
        /// </summary>
        public void begin(Action action)
        {
            pending_ = form.BeginInvoke(action);
        }

        /// <summary>
        /// Waits for a dialog with the caption, closes it and returns its message.
        /// </summary>
        public string closeDialog(string caption)
        {
            Form dialog = waitForDialog(caption);
            FieldInfo message = dialog.GetType().GetField("msgbox_text", ANY);
            string text = message == null ? "" : (string)message.GetValue(dialog);
            dialog.Invoke((Action)dialog.Close);
            return text;
        }

        public Form waitForDialog(string caption)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (true)
            {
                Form dialog = ui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form && f.Text == caption && f.Visible));
                if (dialog != null)
                {
                    return dialog;
                }
                Assert.True(DateTime.Now < end, "no dialog \"" + caption + "\"");
                Thread.Sleep(50);
            }
        }

        public void click(string control)
        {
            ui(() =>
            {
                object item = get<object>(control);
                if (item is ToolStripItem)
                {
                    ((ToolStripItem)item).PerformClick();
                }
                else
                {
                    ((Button)item).PerformClick();
                }
            });
        }

        /// <summary>
        /// Closes the window as a user does and waits for the UI thread to end.
        /// </summary>
        public void close()
        {
            if (pending_ != null)
            {
                Assert.True(pending_.AsyncWaitHandle.WaitOne(10000), "a dialog is still open");
            }
            if (uiThread.IsAlive)
            {
                ui(() => form.Close());
                Assert.True(uiThread.Join(10000), "the window did not close");
            }
        }

        public void Dispose()
        {
            close();
            api.disconnect();
        }
    }
}
