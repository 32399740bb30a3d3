/*
 * Runs as a Quartz stateful job that backs up one application's SQL Server database. Execute reads
 * the application's Guid from the job data map and looks up its settings. It runs an optional
 * pre-backup shell command through ExeCommand, has MsSqlHandler write and verify a .bak file,
 * packs that file into a zip with WriteInZipOutputStream and deletes the .bak. Backup or zip
 * failures are logged and rethrown, so pruning old files and shrinking the database happen only
 * after a successful backup.
 */
using System;
using Quartz;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;
using System.Diagnostics;
using System.Reflection;

namespace Drarador.ApplicationCenter.Database
{
	/// <summary>
	/// 在指定的时间执行数据库备份任务
	/// </summary>
    public sealed class DatabaseBackupJob : IStatefulJob
    {
        static Drarador.Logging.ILogger logger = Drarador.Logging.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // 执行指定控制台命令
        public string ExeCommand(string commandText)
        {
            // Writing exit lets cmd.exe end so ReadToEnd returns. Only standard output comes back;
            // standard error is read and dropped, so a full error pipe cannot block the command.
            // A start failure returns the exception message instead.
            Process p = new Process();
            p.StartInfo.FileName = "cmd.exe";
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardInput = true;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = true;
            p.StartInfo.CreateNoWindow = true;
            string strOutput = null;
            try
            {
                p.Start();
                p.BeginErrorReadLine();
                // The command goes into cmd.exe's standard input as one line, so it runs as if
                // typed at a prompt; its output is returned, but Execute ignores it.
                p.StandardInput.WriteLine(commandText);
                p.StandardInput.WriteLine("exit");
                strOutput = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                p.Close();
            }
            catch (Exception e)
            {
                strOutput = e.Message;
            }
            return strOutput;
        }


        public void Execute(JobExecutionContext context)
        {
            // The entry must hold a Guid; if the entry is missing, the unboxing cast throws.
            Guid id = (Guid)context.JobDetail.JobDataMap.Get("ApplicationInformation");
            ApplicationInformation applicationInformation;
            if (!ApplicationCenterPersistence.Instance.TryGet(id, out applicationInformation))
            {
                // 应用程序已经不存在，在这边，一般是应用程序执行了更名操作
                return;
            }
            // Applications without database or backup settings are skipped without logging
            // anything.
            if (applicationInformation==null || applicationInformation.Database==null || applicationInformation.Backup==null)
            {
                return;
            }

            ApplicationDatabaseInformation database = applicationInformation.Database;
            ApplicationBackupInformation backup = applicationInformation.Backup;
            string targetDirectory = backup.GetTargetDirectory(GlobalSettings.Instance);
                
            logger.Info(string.Format("开始备份数据库“{0}”到 {1} 文件夹", database.Database, targetDirectory));

            // 执行备份前命令
            if (!string.IsNullOrEmpty(backup.PreCmd))
            {
                logger.Info(string.Format("执行备份前命令：{0}", backup.PreCmd));
                // The result is ignored, and ExeCommand returns start failures as text, so the
                // backup goes ahead whatever the command did.
                ExeCommand(backup.PreCmd);
            }

            try
            {
                // 备份数据库
                string backupFile;
                using (MsSql.MsSqlHandler sqlHandler = new MsSql.MsSqlHandler(GlobalSettings.Instance, database))
                {
                    // The returned path may lie in the backup root folder instead of
                    // targetDirectory when the target is not on a fixed drive; the zip is still
                    // written to targetDirectory.
                    backupFile = sqlHandler.Backup(database.Database, targetDirectory);
                }

                // 生成压缩文件
                string backupFileName = Path.GetFileNameWithoutExtension(backupFile);
                // The zip takes the .bak base name, e.g. Shop_db_ followed by a minute stamp, with
                // .zip appended, placed in targetDirectory.
                string zipFileName = Path.Combine(targetDirectory, backupFileName + ".zip");
                // File buffer of 4096 × 1024 = 4,194,304 bytes; the 4096-byte copy buffer below is
                // separate.
                using (FileStream zipFileStream = File.Create(zipFileName, 4096 * 1024, FileOptions.None))
                {
                    using (ZipOutputStream zipStream = new ZipOutputStream(zipFileStream))
                    {
                        // Level 8 on SharpZipLib's 0–9 compression scale.
                        zipStream.SetLevel(8);
                        byte[] buffer = new byte[4096];
                        WriteInZipOutputStream(zipStream, backupFile, buffer);
                        zipStream.Finish();
                        zipStream.Close();
                    }
                }
                // The .bak is deleted only after the zip stream has finished and closed, so a
                // failure while zipping leaves the .bak in place.
                File.Delete(backupFile);
                logger.Info(string.Format("成功备份数据库“{0}”到 {1} ", database.Database, zipFileName));
            }
            catch (Exception ex)
            {
                logger.Error(string.Format("备份数据库“{0}”到 {1} 文件夹时发生错误。", database.Database, targetDirectory), ex);
                // Rethrowing keeps the original stack and hands the failure to the scheduler;
                // pruning and shrinking are skipped.
                throw;
            }

            // 清理过期备份
            if (backup.DeleteHistory)
            {
                // 要清理的备份时间点
                DateTime time = DateTimeUtility.Now;

                // Cut-off example: ReserveTimespan 2 with unit Week gives now minus 14 days. Any
                // unit that is neither Day nor Week is taken as months.
                if (backup.ReserveTimespanUnit == BackupReserveTimespanUnit.Day)
                {
                    // 当保留时间单位设定为“天”时，算出这个日期
                    time = time.AddDays(0 - backup.ReserveTimespan);        // 减一下就是多少天前，以下类同
                }
                else if (backup.ReserveTimespanUnit == BackupReserveTimespanUnit.Week)
                {
                    // 当保留时间单位设定为“周”时，算出这个日期
                    time = time.AddDays(0 - (backup.ReserveTimespan * 7));
                }
                else
                {
                    // 当保留时间单位设定为“月”时，算出这个日期
                    time = time.AddMonths(0 - backup.ReserveTimespan);
                }

                DirectoryInfo dataDirectory = new DirectoryInfo(targetDirectory);
                // Every file directly in targetDirectory is checked, whatever its extension;
                // subfolders are not searched.
                FileInfo[] files = dataDirectory.GetFiles();
                foreach (FileInfo file in files)
                {
                    // A file written exactly at the cut-off is deleted as well.
                    if (file.LastWriteTime <= time)
                    {
                        try
                        {
                            file.Delete();
                        }
                        catch
                        {
                            ;       // 为了让文件允许被分析到，这里要吞掉所有异常
                        }
                    }
                }
            }

            // 收缩数据库
            if (backup.Shrink)
            {
                using (MsSql.MsSqlHandler sqlHandler = new MsSql.MsSqlHandler(GlobalSettings.Instance, database))
                {
                    // Shrinking also truncates the log. It needs a new handler because the backup
                    // handler was disposed above.
                    sqlHandler.ShrinkDatabaseSize(true);
                }
            }

            return;

        } // EndMethod: Execute()
        
		/// <summary>
		/// Adds one entry named by the file name alone, stamped with the current time, and copies
		/// the file in buffer-sized chunks. The last Read returns 0, and writing 0 bytes adds
		/// nothing before the loop ends.
		/// </summary>
		private static void WriteInZipOutputStream(ZipOutputStream zipStream, string file, byte[] buffer)
		{
			ZipEntry entry = new ZipEntry(Path.GetFileName(file))
			{
				DateTime = DateTime.Now
			};
			zipStream.PutNextEntry(entry);
			using (FileStream inFileStream = File.OpenRead(file))
			{
				int bufferSize;
				do
				{										
					bufferSize = inFileStream.Read(buffer, 0, buffer.Length);
					zipStream.Write(buffer, 0, bufferSize);
				}
				while (bufferSize > 0);
			}
		}			
    }

}
