/*
 * Grants change access on a directory to NETWORK SERVICE, or to ASPNET on systems older than
 * Windows Server 2003, by running CACLS.EXE with its output sent to the given writer.
 */
using System.IO;
using System.Text;

namespace Drarador.ApplicationCenter
{
    /// <summary>
    /// 表示CACLS程序的UI。
    /// </summary>
    public sealed class Cacls
    {
        private readonly string path;
        private readonly bool recursive;

        public Cacls(string path, bool recursive)
        {
            this.path = path;
            this.recursive = recursive;
        }

        public void Run(TextWriter logger)
        {
            ProcessRunner runner = new ProcessRunner();
            runner.OutputWriter = logger;
            runner.FileName = "CACLS.EXE";

            // The target is "." while the working directory is set to path. /E edits the existing
            // ACL instead of replacing it and /T recurses into subfolders, producing arguments
            // such as . /T /E /G "NETWORK SERVICE":C.
            StringBuilder argumentBuilder = new StringBuilder(".");            
            if (recursive) {
                argumentBuilder.Append(" /T");
            }
            argumentBuilder.Append(" /E /G");
            if (Win32.IsOSAtLeastWindows2003) {
                argumentBuilder.Append(" \"NETWORK SERVICE\"");
            }
            else {
                argumentBuilder.Append(" ASPNET");
            }
            argumentBuilder.Append(":C");
            runner.Arguments = argumentBuilder.ToString();

            runner.WorkingDirectory = path;
            runner.StartProcess();
        }
    }
}
