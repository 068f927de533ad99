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
    /// boxes are noted in Messages and closed, the convert confirmation gets OK or Abort.
    /// </summary>
    public sealed class ModalWindows : IDisposable
    {
        private readonly Timer _timer = new Timer { Interval = 100 };
        private readonly HashSet<Form> _answered = new HashSet<Form>();

        public string FileToOpen;
        public bool ConfirmConversion;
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
                string type = form.GetType().FullName;
                if (type.EndsWith("MessageBoxForm"))
                {
                    Messages.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                    form.Close();
                }
                else if (type.EndsWith("DialogForm"))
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
                else
                {
                    List<Control> controls = form.Controls.Cast<Control>().ToList();
                    Windows.Add(form.Text + ": " + string.Join(" | ", controls.OfType<Label>().Select(l => l.Text)));
                    Button(controls, ConfirmConversion ? "OK" : "Abort").PerformClick();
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
