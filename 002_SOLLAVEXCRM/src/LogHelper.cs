/*
 * Appends timestamped lines to named log files under the user's application data folder; one
 * shared lock serializes writes, and the exception overload flattens the chain of inner exception
 * messages into the logged text.
 */
using System;
using System.IO;

namespace SOLLAVEX.CRM
{
    public class LogHelper
    {
        private static Object lockObj = new Object();
 
        private static string getErrorDescription(Exception exc)
        {
             string strDescription = exc.Message;
             if (exc.InnerException != null)
             {
                 // Recursion joins each inner message with an arrow, so outer "A" with inner "B"
                 // gives "A --> B".
                 strDescription = strDescription + " --> " + getErrorDescription(exc.InnerException);
             }
             return strDescription;
        }

        public static void Log(String fileName, String text)
        {
            lock (lockObj)
            {
                // Any failure here is swallowed, so logging never raises an exception to its
                // caller.
                try
                {
                    
                    string savePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BRIVOLIA Assistant CRM Integration\\Logs");
                    if (!Directory.Exists(savePath))
                    {
                        Directory.CreateDirectory(savePath);
                    }

                    File.AppendAllText(Path.Combine(savePath, fileName), DateTime.Now.ToString() + " - " + text + Environment.NewLine);
                }
                catch (Exception)
                {
                }
            }
        }

        public static void Log(String fileName, String text, Exception exc)
        {
            Log(fileName, text + getErrorDescription(exc));
        }
    }
}
