using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Tests.Support
{
    /// <summary>
    /// Answers the modal windows that the code under test opens, so that a test never waits for a
    /// person: a timer on the test's thread, run by the modal window's own message loop, looks at the
    /// open windows and answers each once. File dialogs get FileToOpen (or Cancel when null), message
    /// boxes are noted in Messages and closed (a question gets Yes or No), the convert confirmation
    /// gets OK or Abort, the plug-ins' other dialogs get the answer the test gives for their type in
    /// Answers; the rest (the dialogs that close themselves, windows shown modeless) are left alone.
    /// </summary>
    public sealed class ModalWindows : IDisposable
    {
        private readonly Timer _timer = new Timer { Interval = 100 };
        private readonly HashSet<Form> _answered = new HashSet<Form>();

        public string FileToOpen;
        public bool ConfirmConversion;
        /// <summary>The answer to a question (a message box with Yes and No).</summary>
        public bool Yes;
        /// <summary>What the user does in a dialog, by the dialog's type name (e.g. "StringInputDialog").</summary>
        public readonly Dictionary<string, Action<Form>> Answers = new Dictionary<string, Action<Form>>();
        public readonly List<string> Messages = new List<string>();
        /// <summary>The texts of every other window answered (its labels), e.g. the confirm dialog.</summary>
        public readonly List<string> Windows = new List<string>();

        public ModalWindows()
        {
            _timer.Tick += (sender, e) => AnswerOpenWindows();
            _timer.Start();
        }

        private void AnswerOpenWindows()
        {
            foreach (Form form in new ArrayList(Application.OpenForms))
            {
                if (!form.Visible || !_answered.Add(form))
                    continue;
                string typeName = form.GetType().FullName;
                Action<Form> answer;
                if (typeName.EndsWith("MessageBoxForm"))
                {
                    Messages.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                    List<Control> controls = form.Controls.Cast<Control>().ToList();
                    if (controls.OfType<Button>().Any(b => b.Text == "Yes"))
                        Button(controls, Yes ? "Yes" : "No").PerformClick();
                    else
                        form.Close();
                }
                else if (typeName.EndsWith("DialogForm"))
                {
                    // The file dialog: type the file name and press Open, as a person would.
                    List<Control> controls = form.Controls.Cast<Control>().ToList();
                    if (FileToOpen == null)
                    {
                        Button(controls, "Cancel").PerformClick();
                        continue;
                    }
                    controls.OfType<ComboBox>().First(c => c.DropDownStyle != ComboBoxStyle.DropDownList && c.GetType() == typeof(ComboBox)).Text = FileToOpen;
                    Button(controls, "Open").PerformClick();
                }
                else if (typeName == "EvneNia.UserConfirmDialog")
                {
                    List<Control> controls = form.Controls.Cast<Control>().ToList();
                    Windows.Add(form.Text + ": " + string.Join(" | ", controls.OfType<Label>().Select(l => l.Text)));
                    Button(controls, ConfirmConversion ? "OK" : "Abort").PerformClick();
                }
                else if (Answers.TryGetValue(form.GetType().Name, out answer))
                {
                    // An answer that fails is noted, and its window closed, so the test goes on to fail.
                    try
                    {
                        answer(form);
                    }
                    catch (Exception e)
                    {
                        Messages.Add("The answer to " + form.GetType().Name + " failed: " + e);
                        form.Close();
                    }
                }
            }
        }

        private static Button Button(IEnumerable<Control> controls, string text)
        {
            return controls.OfType<Button>().First(b => b.Text.Replace("&", "") == text);
        }

        public void Dispose()
        {
            _timer.Stop();
            _timer.Dispose();
        }
    }
}
