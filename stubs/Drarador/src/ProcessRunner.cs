// Stand-in for the maker's platform library (Drarador.dll); not this product's code.
using System.Diagnostics;
using System.IO;

namespace Drarador
{
    /// <summary>
    /// 运行外部程序，把它的输出复制到 OutputWriter，并等待它结束。
    /// </summary>
    public sealed class ProcessRunner
    {
        public string FileName { get; set; }

        public string Arguments { get; set; }

        public string WorkingDirectory { get; set; }

        public TextWriter OutputWriter { get; set; }

        public void StartProcess()
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(this.FileName, this.Arguments);
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            startInfo.CreateNoWindow = true;
            if (!string.IsNullOrEmpty(this.WorkingDirectory))
            {
                startInfo.WorkingDirectory = this.WorkingDirectory;
            }
            TextWriter writer = this.OutputWriter ?? TextWriter.Null;
            using (Process process = new Process())
            {
                process.StartInfo = startInfo;
                process.ErrorDataReceived += delegate(object sender, DataReceivedEventArgs e)
                {
                    if (e.Data != null)
                    {
                        lock (writer) { writer.WriteLine(e.Data); }
                    }
                };
                process.Start();
                process.BeginErrorReadLine();
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                {
                    lock (writer) { writer.WriteLine(line); }
                }
                process.WaitForExit();
            }
        }
    }
}
