/*
 * Extends log4net's rolling file appender so that, each time a log file is opened, old .log files
 * in its directory are deleted first.
 */
using log4net.Appender;
using log4net.Repository.Hierarchy;
using System;
using System.IO;

namespace DorveDex
{
    public class RollingFileAppender : log4net.Appender.RollingFileAppender
    {
        protected override void OpenFile(string fileName, bool append)
        {
            var dir = Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            // With LogRotate at 7, any .log file created more than seven days before now is
            // removed.
            var rotateDate = DateTime.Now.AddDays(-1 * Configuration.LogRotate);

            foreach (FileInfo fi in dir.GetFiles("*.log"))
            {
                if (fi.CreationTime < rotateDate)
                    fi.Delete();
            }

            base.OpenFile(fileName, append);
        }
    }
}
