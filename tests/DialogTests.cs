using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using DVDVideoSoft.SubscriptionMgr2;
using DVDVideoSoft.Utils;
using Microsoft.Win32;
using NativeInterop;
using Xunit;
using Timer = System.Windows.Forms.Timer;

namespace PremiumMembershipOffer.Tests
{
    /// <summary>
    /// Each test changes process-wide state: culture, command line, PATH, registry values and the
    /// synchronization context. The fields capture that state at construction, and Dispose puts it
    /// back.
    /// </summary>
    public class DialogTests : IDisposable
    {
        private const string CompanyKey = @"Software\DVS";
        private const string ManagerKey = CompanyKey + @"\Manager";

        private readonly CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        private readonly CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;
        private readonly SynchronizationContext context = SynchronizationContext.Current;
        private readonly string[] commandLine = Environment.GetCommandLineArgs();
        private readonly string path = Environment.GetEnvironmentVariable("PATH");
        /// <summary>
        /// This is recorded so that Dispose deletes the key tree only when the tests created it.
        /// </summary>
        private readonly bool companyKeyExisted = Registry.CurrentUser.OpenSubKey(CompanyKey) != null;
        /// <summary>
        /// These are undo actions for registry values and temporary folders, run in the order they
        /// were added.
        /// </summary>
        private readonly List<Action> restores = new List<Action>();

        public DialogTests()
        {
            // The worker reports back on the dialog's thread, as under Application.Run.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        }

        public void Dispose()
        {
            // Restores run before the tree is deleted, because their CreateSubKey would otherwise
            // bring back the key just removed.
            restores.ForEach(restore => restore());
            if (!companyKeyExisted)
            {
                Registry.CurrentUser.DeleteSubKeyTree(CompanyKey, false);
            }
            SetCommandLine(commandLine);
            Environment.SetEnvironmentVariable("PATH", path);
            SynchronizationContext.SetSynchronizationContext(context);
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = uiCulture;
        }

        [Fact]
        public void OpensWithTheEnglishStringsADisabledActivateButtonAndTheFourItemMenu()
        {
            using (Main dialog = new Main())
            {
                Button activate = dialog.Controls.OfType<Button>().Single();
                Assert.Equal("Activate", activate.Text);
                Assert.False(activate.Enabled);
                Assert.Contains(dialog.Controls.OfType<Label>(), label => label.Text == "Enter activation key:");

                ToolStripItemCollection items = dialog.ContextMenuStrip.Items;
                Assert.Equal(4, items.Count);
                Assert.Equal("Buy Now", items[0].Text);
                Assert.Equal("Go to https://www.example.com", items[1].Text);
                Assert.IsType<ToolStripSeparator>(items[2]);
                Assert.Equal("Show subscription request code", items[3].Text);
            }
        }

        [Theory]
        [InlineData("de-DE", "de-DE")]
        [InlineData(null, "fr-FR")]
        [InlineData("nl-NL", "")]
        public void TakesTheCultureFromTheFirstArgumentElseFromTheRegistry(string argument, string expected)
        {
            // This starts from the invariant culture, whose name is empty, so an expected empty
            // name means the culture was left unchanged.
            Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
            SetRegistryValue("CurrentCulture", "fr-FR");
            // With no argument only the program name is passed, leaving the registry value as the
            // only source.
            SetCommandLine(argument == null ? new[] { "PremiumMembershipOffer.exe" } : new[] { "PremiumMembershipOffer.exe", argument });

            using (new Main())
            {
                Assert.Equal(expected, Thread.CurrentThread.CurrentUICulture.Name);
            }
        }

        [Fact]
        public void TypingUpperCasesLettersAndEnablesActivateOnlyWhileTheBoxHoldsText()
        {
            using (Main dialog = new Main())
            {
                TextBox key = dialog.Controls.OfType<TextBox>().Single();
                Button activate = dialog.Controls.OfType<Button>().Single();
                // Typed rather than assigned so that the box's own key handling runs; letters are
                // upper-cased while digits and dashes stay.
                Type(key, "ab1-c");
                Assert.Equal("AB1-C", key.Text);
                Assert.True(activate.Enabled);

                key.Clear();
                Assert.False(activate.Enabled);
            }
        }

        [Fact]
        public void ActivateShowsTheRefusalAndEnablesBothInputsAgain()
        {
            using (Main dialog = new Main())
            {
                Assert.Equal("Premium Membership: Wrong activation key.", Activate(dialog, "KEY"));
                Assert.True(dialog.Controls.OfType<Button>().Single().Enabled);
                Assert.True(dialog.Controls.OfType<TextBox>().Single().Enabled);
            }
        }

        /// <summary>
        /// A string UseProxy, or a numeric one whose selected proxy value is stored as a number,
        /// fails. With UseProxy 0 the address's kind does not matter.
        /// </summary>
        [Theory]
        [InlineData("2", null, true)]
        [InlineData(2, "ProxyAddress", true)]
        [InlineData(1, "SystemProxyPort", true)]
        [InlineData(0, "ProxyAddress", false)]
        public void AValueOfTheWrongKindShowsCode100001WhereTheWorkerReadsIt(object useProxy, string wrongKindName, bool fails)
        {
            SetRegistryValue("UseProxy", useProxy);
            if (wrongKindName != null)
            {
                // An int is stored as a DWORD, which is the wrong kind for these values.
                SetRegistryValue(wrongKindName, 8080);
            }
            using (Main dialog = new Main())
            {
                string box = Activate(dialog, "KEY");
                Assert.Equal(fails ? "Premium Membership: Registration result code: 100001" : "Premium Membership: Wrong activation key.", box);
            }
        }

        [Fact]
        public void BuyNowOpensTheStoreAddress()
        {
            string log = RecordBrowser();
            using (Main dialog = new Main())
            {
                dialog.ContextMenuStrip.Items[0].PerformClick();
            }
            Assert.Equal("https://www.example.com/store", ReadWhenWritten(log));
        }

        [Fact]
        public void GoToOpensTheRedirectAddressInTheCultureOfTheArgument()
        {
            string log = RecordBrowser();
            SetCommandLine(new[] { "PremiumMembershipOffer.exe", "it-IT" });
            using (Main dialog = new Main())
            {
                dialog.ContextMenuStrip.Items[1].PerformClick();
            }
            Assert.Equal("https://www.example.com/redirect?lang=it-IT&page=1", ReadWhenWritten(log));
        }

        [Theory]
        [InlineData(DialogResult.Yes)]
        [InlineData(DialogResult.No)]
        public void TheRequestCodeHoldsThePackedMachineIdAndYesCopiesIt(DialogResult answer)
        {
            // The expected packed id is computed with the same calls so that it can be found in
            // the box text.
            string machineId = SysUtils.GetDiskSerialNumber(Environment.GetFolderPath(Environment.SpecialFolder.System)).ToString();
            string packed = new SubscriptionMgr().packupHardwareId(NativeHelper.DecryptString(64) + machineId);
            // A known clipboard value shows whether No leaves it untouched.
            Clipboard.SetText("before");
            using (Main dialog = new Main())
            {
                string box = Run(dialog, () => dialog.ContextMenuStrip.Items[3].PerformClick(), answer);
                Assert.StartsWith("Order premium subscription: Subscription request code:", box);
                Assert.Contains(packed, box);
            }
            string clipboard = Clipboard.GetText();
            if (answer == DialogResult.Yes)
            {
                Assert.Contains(packed, clipboard);
            }
            else
            {
                Assert.Equal("before", clipboard);
            }
        }

        private static string Activate(Main dialog, string key)
        {
            return Run(dialog, () =>
            {
                dialog.Controls.OfType<TextBox>().Single().Text = key;
                dialog.Controls.OfType<Button>().Single().PerformClick();
            }, DialogResult.OK);
        }

        /// <summary>
        /// Shows the dialog, does the user's action once it is shown, answers the message box that
        /// follows with the given button and closes the dialog. Returns the box's caption and text.
        /// </summary>
        private static string Run(Main dialog, Action act, DialogResult answer)
        {
            string shown = null;
            // Polls every 20 ms for a visible form other than the dialog, which is taken to be the
            // message box.
            using (Timer timer = new Timer { Interval = 20 })
            {
                // The dialog closes after 20 seconds even if no box appears, so a test fails
                // instead of hanging.
                DateTime deadline = DateTime.Now.AddSeconds(20);
                timer.Tick += delegate
                {
                    Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form != dialog && form.Visible);
                    if (box != null)
                    {
                        // Mono's message box keeps its text in this field.
                        shown = box.Text + ": " + box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                        // Setting DialogResult closes the modal box. A later tick then finds no
                        // box and a recorded text, and closes the dialog.
                        box.DialogResult = answer;
                    }
                    else if (shown != null || DateTime.Now > deadline)
                    {
                        dialog.Close();
                    }
                };
                // The action runs from the dialog's queue, so that the timer goes on answering
                // while a box started by it is open.
                dialog.Shown += delegate { dialog.BeginInvoke(act); };
                timer.Start();
                // The modal loop also runs the timer ticks.
                dialog.ShowDialog();
            }
            return shown;
        }

        /// <summary>Hands each character to the box as the window system does for a typed key.</summary>
        private static void Type(TextBox box, string text)
        {
            // WndProc is protected, so it is reached by reflection. Reading Handle creates the
            // window if it does not yet exist.
            MethodInfo windowProcedure = typeof(TextBox).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (char c in text)
            {
                const int WM_CHAR = 0x0102;
                windowProcedure.Invoke(box, new object[] { Message.Create(box.Handle, WM_CHAR, (IntPtr)c, IntPtr.Zero) });
            }
        }

        private void SetRegistryValue(string name, object value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(ManagerKey))
            {
                object old = key.GetValue(name);
                // The kind is kept so that a restored value gets back its original registry type.
                RegistryValueKind kind = old == null ? RegistryValueKind.Unknown : key.GetValueKind(name);
                restores.Add(() =>
                {
                    using (RegistryKey restored = Registry.CurrentUser.CreateSubKey(ManagerKey))
                    {
                        if (old == null)
                        {
                            // The value did not exist before the test, so it is removed; false
                            // ignores a value that is already gone.
                            restored.DeleteValue(name, false);
                        }
                        else
                        {
                            restored.SetValue(name, old, kind);
                        }
                    }
                });
                // An int becomes a DWORD and a string becomes a string value, which is how the
                // test rows make a value of the wrong kind.
                key.SetValue(name, value);
            }
        }

        /// <summary>
        /// Puts an xdg-open first on PATH that writes the address it is given to a file, and
        /// returns that file's path.
        /// </summary>
        private string RecordBrowser()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            restores.Add(() => Directory.Delete(folder, true));
            string log = Path.Combine(folder, "opened");
            string script = Path.Combine(folder, "xdg-open");
            // The script writes to a .part file and then renames it, so the log appears only when
            // complete and is never read half-written.
            File.WriteAllText(script, "#!/bin/sh\nprintf %s \"$1\" > \"" + log + ".part\" && mv \"" + log + ".part\" \"" + log + "\"\n");
            Process.Start("chmod", "+x " + script).WaitForExit();
            // The folder goes first on the colon-separated PATH so this script is found before any
            // installed xdg-open.
            Environment.SetEnvironmentVariable("PATH", folder + ":" + Environment.GetEnvironmentVariable("PATH"));
            return log;
        }

        private static string ReadWhenWritten(string log)
        {
            // Waits up to 10 seconds, because xdg-open runs as a separate process.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(log), 10000), "xdg-open was not started");
            return File.ReadAllText(log);
        }

        /// <summary>
        /// __Internal resolves the symbol in the running executable, where the Mono runtime exports
        /// it.
        /// </summary>
        [DllImport("__Internal")]
        private static extern int mono_runtime_set_main_args(int argc, string[] argv);

        /// <summary>Gives the process the command line that Main reads.</summary>
        private static void SetCommandLine(string[] arguments)
        {
            // The first element is the program name, and any argument follows at index 1.
            mono_runtime_set_main_args(arguments.Length, arguments);
        }
    }
}
