/*
 * Appends one timestamped, space-separated line per call to a per-category log file under the web
 * application's App_Data folder.
 */
using System;
using System.IO;
using System.Web.Hosting;

namespace FT
{
    public static class LogWriter
    {
        static readonly object objLock = new object();

        // One line a call, in App_Data/{category}.log.
        public static void WriteLog(string strPage, string strMethod, string strMessage, string strCategory)
        {
            string strLine = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + strPage + " " + strMethod + " " + strMessage + Environment.NewLine;
            // A single lock shared by all categories keeps concurrent requests from appending at
            // the same time.
            lock (objLock)
                File.AppendAllText(HostingEnvironment.MapPath("~/App_Data/" + strCategory + ".log"), strLine);
        }
    }
}
