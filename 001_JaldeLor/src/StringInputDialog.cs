/*
 * Asks for a string whose length must lie between minChars and maxChars. Every text change
 * re-checks the length: if it fits, the OK button is enabled and the status strip cleared;
 * otherwise the button is disabled and the rules are shown. An accepted click stores the text in
 * introducedText and closes with DialogResult.OK.
 */
using System;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using JaldeLor.Properties;

namespace JaldeLor
{
    public partial class StringInputDialog : Form
    {
        private int minChars;
        private int maxChars;
        public string introducedText;

        /// <summary>
        /// Opens with its top-left corner at the mouse cursor. introducedText stays null unless OK
        /// accepts the text, so a cancelled dialog leaves it null.
        /// </summary>
        public StringInputDialog(string title, int minChars, int maxChars, string default_text)
        {
            InitializeComponent();
            this.StartPosition = FormStartPosition.Manual;
            this.SetBounds(Cursor.Position.X, Cursor.Position.Y, this.Width, this.Height);
            this.minChars = minChars; this.maxChars = maxChars;
            this.Text = title;
            textBox1.Text = default_text;
            this.Icon = Constants.GetFormIco();
            introducedText = null;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            if (check_text())
            {
                introducedText = textBox1.Text;
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            else
            {
                string msg = getTextRulesText();
                MessageBox.Show(msg);                
            }
        }
        /// <summary>
        /// Both bounds are inclusive: with minChars 3 and maxChars 10, 'ab' and an 11-character
        /// text fail, while 'abc' passes.
        /// </summary>
        private bool check_text()
        {
            if (textBox1.Text.Length < minChars)
            {
                return false;
            }
            else if (textBox1.Text.Length > maxChars)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Validates the default text so the button and status strip start in the right state.
        /// </summary>
        private void StringInputDialog_Load(object sender, EventArgs e)
        {
            checkText_and_updateControls();
        }

        /// <summary>
        /// Fills in the resource text: {#} becomes a line break, and {#min} and {#max} become the
        /// two limits.
        /// </summary>
        private string getTextRulesText()
        {
            string txt = Resources.ResourceManager.GetString("text102").Replace("{#}", "\n");
            txt = txt.Replace("{#min}", minChars.ToString());
            txt = txt.Replace("{#max}", maxChars.ToString());
            return txt;
        }
        private void textBox1_TextChanged(object sender, EventArgs e)
        {
            checkText_and_updateControls();
        }
        private void checkText_and_updateControls()
        {
            if (check_text())
            {               
                statusStrip1.Items[0].Text = "";
                button1.Enabled = true;
            }
            else
            {
                statusStrip1.Items[0].Text = getTextRulesText();
                button1.Enabled = false;
            }
        }
    }
}
