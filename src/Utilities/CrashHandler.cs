/*
 * Saves a fatal exception as a JSON crash report in isolated storage and offers to mail it on a
 * later launch. App calls LogFatalException from its unhandled-exception handler, and calls
 * ReportErrors after the first navigation of a launch. ReportErrors reads the file, asks the user,
 * opens an email compose task with the report and deletes the file whichever answer is given. The
 * file helpers swallow every exception, so a missing or unreadable file reads as an empty string.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Text;
using System.Windows;
using NORROVIO.ScoreCenter.Common;
using NORROVIO.ScoreCenter.Common.Tasks;
using NORROVIO.ScoreCenter.Models;
using Newtonsoft.Json;

namespace NORROVIO.ScoreCenter.Utilities
{
	public static class CrashHandler
	{
		private const int MaxEmailLength = 30000;
		private const string FeedbackEmail = "app-feedback@support.example";
        
		/// <summary>
		/// Computed once, when the class is first used: the second comma-separated part of the
		/// assembly's full name, which is its "Version=..." part, trimmed of the leading space.
		/// </summary>
		private static string FeedbackSubject = String.Format("NORROVIO ScoreCenter WP7 Feedback ({0}-RELEASE)",
			Assembly.GetExecutingAssembly().FullName.Split(',')[1].Trim());
        
		/// <summary>
		/// {0} receives the report text, placed below the user's own line.
		/// </summary>
		private const string FeedbackBody = "I was doing the following:\n\n{0}";
		
        public const string FatalErrorLogFile = "/FatalErrorLog.txt";


        /// <summary>
        /// The old report is removed first, so only the latest crash is kept.
        /// </summary>
        public static void LogFatalException(Exception exp)
        {
            DeleteFile(FatalErrorLogFile);
            SaveFile(FatalErrorLogFile, GenerateErrorReport(exp));
        }


        public static string GetLastErrorData()
        {
            return LoadFile(FatalErrorLogFile);
        }


        public static void ClearLastErrorData()
        {
            DeleteFile(FatalErrorLogFile);
        }


        public static void ReportErrors()
        {
            String data = LoadFile(FatalErrorLogFile);
            // An empty load covers both a missing file and a read error, and in either case
            // nothing is shown.
            if (!String.IsNullOrEmpty(data))
            {
                if (MessageBoxResult.OK == MessageBox.Show(String.Empty, "The previous session crashed. Send error detail?", MessageBoxButton.OKCancel))
                {
                    // A report longer than MaxEmailLength is cut: 45,000 characters become the
                    // first 30,000.
                    String strEmailBody = data;

                    // Make sure the email size doesn't exceed our maximum.
                    if (strEmailBody.Length > MaxEmailLength)
                        strEmailBody = strEmailBody.Substring(0, MaxEmailLength);

					CustomEmailComposeTask email = new CustomEmailComposeTask()
					                               	{
					                               		Subject = FeedbackSubject,
					                               		Body = String.Format(FeedbackBody, strEmailBody),
					                               		To = FeedbackEmail,
					                               	};
                    // Deleted before the task is shown, so the report is offered only once,
                    // whether or not the mail is sent.
                    DeleteFile(FatalErrorLogFile); 
                    Application.Current.ShowTask(email);
                }
                else
                {
                    DeleteFile(FatalErrorLogFile);
                }
            }
        }


        private static void SaveFile(string filePath, string fileContent)
        {
            try
            {
                using (var appStorageFile = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (Stream stream = new IsolatedStorageFileStream(filePath, System.IO.FileMode.Create, appStorageFile))
                    {
                        // The writer is not disposed. Flush pushes its text into the stream before
                        // the using block closes the stream.
                        var writer = new System.IO.StreamWriter(stream);
                        writer.WriteLine(fileContent);
                        writer.Flush();
                    }
                }
            }
            catch
            {
            }
        }


        private static string LoadFile(string filePath)
        {
            try
            {
                using (var appStorageFile = IsolatedStorageFile.GetUserStoreForApplication())
                {

                    if (appStorageFile.FileExists(filePath))
                    {
                        using (var sr = new StreamReader(appStorageFile.OpenFile(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read)))
                            return sr.ReadToEnd();
                    }
                    return String.Empty;
                }
            }
            catch
            {
                return String.Empty;
            }
        }


        private static void DeleteFile(string path)
        {
            try
            {
                using (IsolatedStorageFile appStorageFile = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (appStorageFile.FileExists(path))
                        appStorageFile.DeleteFile(path);
                }
            }
            catch
            {
            }
        }


        private static string GenerateErrorReport(Exception exp)
        {
            var strBuilder = new StringBuilder();
            // StackTrace holds the top exception's trace. Then, for each inner exception from
            // outer to inner, it adds a blank line, that exception's message and its trace. The
            // top exception's own message goes in Message.
            strBuilder.AppendLine(exp.StackTrace);

            for (Exception innerException = exp.InnerException; innerException != null; innerException = innerException.InnerException)
            {
                strBuilder.AppendLine();
                strBuilder.AppendLine(innerException.Message);
                strBuilder.AppendLine(innerException.StackTrace);
            }

            // DateTime uses the sortable "s" pattern, yyyy-MM-ddTHH:mm:ss, in UTC.
            var report = new CrashReport
                         	{
                                DateTime = DateTime.UtcNow.ToString("s"),
                                Type = exp.GetType().ToString(),
                                Message = exp.Message,
                                StackTrace = strBuilder.ToString(),
                            };

            return JsonConvert.SerializeObject(report);
        }
	}
}
