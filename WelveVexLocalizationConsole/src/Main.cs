using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using WelveVex.HookingLibrary;

namespace WelveVex.Localization.Console
{
    /// <summary>
    /// The window: a command box, a run button, and an output box that shows what the commands
    /// tell.
    /// </summary>
    public class Main : Form
    {
        private readonly TextBox commandBox = new TextBox { Dock = DockStyle.Fill };
        private readonly Button runButton = new Button { Text = "Run", Dock = DockStyle.Right };
        private readonly TextBox outputBox = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill, Font = new Font(FontFamily.GenericMonospace, 9) };

        /// <summary>
        /// Appends what the console trace source writes to the output box.
        /// </summary>
        private class OutputListener : TraceListener
        {
            private readonly TextBox output;

            public OutputListener(TextBox output)
            {
                this.output = output;
            }

            public override void Write(string message)
            {
                output.AppendText(message);
            }

            public override void WriteLine(string message)
            {
                output.AppendText(message + Environment.NewLine);
            }

            public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
            {
                WriteLine(message);
            }
        }

        public Main()
        {
            Text = "WelveVex Localization Console";
            ClientSize = new Size(640, 400);
            Panel commandPanel = new Panel { Dock = DockStyle.Top, Height = Math.Max(commandBox.PreferredHeight, runButton.PreferredSize.Height) };
            commandPanel.Controls.Add(commandBox);
            commandPanel.Controls.Add(runButton);
            Controls.Add(outputBox);
            Controls.Add(commandPanel);
            AcceptButton = runButton;
            runButton.Click += (sender, e) => ExecuteCommand(commandBox.Text);
            Utils.ConsoleTraceSource.Listeners.Add(new OutputListener(outputBox));
        }

        /// <summary>
        /// Runs the command through the Commander; an empty command shows nothing and fails
        /// nothing.
        /// </summary>
        public bool ExecuteCommand(string cmdline)
        {
            if (string.IsNullOrWhiteSpace(cmdline))
                return true;
            commandBox.Text = cmdline.Trim();
            return HookingInstance.CurrentInstance.Commander.Execute(cmdline);
        }
    }
}
