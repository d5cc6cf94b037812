using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
namespace LogsSpace
{
	/// <summary>
	/// Process-wide logger reached through Instance; nothing is written until
	/// setLoggerEnabled(true) runs init().
	/// </summary>
	public class logs
	{
		private string mName = "";
		private string mPath;
		private string mLogPath;
		private string mLogTime = "";
		private StreamWriter mSW;
		private int mLogCount = 10;
		private bool mDebug = true;
		private bool mCreateHandleOne;
		private bool isLoggerEnabled = false;
		private string Project = "BRIVERIA\\SolmeRio\\Log";
		private long maxFileSize = 10 * 1024 * 1024;  // 10M byte
		private static readonly logs _instance = new logs();
		public static logs Instance
		{
			get
			{
				return _instance;
			}
		}
		private logs(string name, bool createOne)
		{
			this.mName = name;
			this.mCreateHandleOne = createOne;
			init();
		}
		private logs()
		{
			init();
		}
		public void init()
		{
			// Returning early leaves mLogPath null, which setLoggerEnabled uses to tell that
			// init() still has to run.
			if(this.isLoggerEnabled == false)
            {
				return;
            }

			DateTime cTime = DateTime.Now;
			String t = cTime.ToString("yyyyMMddHHmmss");
			this.mLogTime = t;
			this.mName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
			mPath = GetTempPath();
			if (mLogTime == "")
			{
				mLogPath = mPath + mName + ".log";
			}
			else {
				// The index file holds a rotating slot number from 1 to mLogCount; any older file
				// in the same slot is deleted so at most mLogCount logs are kept.
				int count = getCurrentCount();
				// Pads single digits only, so slot 3 gives "_03_" while slot 10 gives "_10_".
				string countStr = count < mLogCount ? "0" + count.ToString() : count.ToString();
				List<string> files = FindFilesWithSubstring(mPath, mName + "_" + countStr);
				foreach (string f in files)
				{
					if (File.Exists(f))
					{
						File.Delete(f);
					}
				}
				mLogPath = mPath + mName + "_" + countStr + "_" + mLogTime + ".log";
			}

			try
			{
				if (File.Exists(mLogPath))
				{
					File.Delete(mLogPath);
				}
			}
			catch (Exception ex)
			{
				log("file create fail=" + ex.Message);
				mDebug = false;
				return;
			}
			
			// With mCreateHandleOne the writer stays open until leave(); otherwise log() opens and
			// closes the file on each call.
			if (mCreateHandleOne)
			{
				mSW = File.AppendText(mLogPath);
				if (mSW == null)
				{
					mDebug = false;
				}
			}
		}
		int getCurrentCount()
		{
			String file = mPath + mName + ".idx";

			int cnt = 0;
			try
			{
				// Open the file using a StreamReader
				using (StreamReader reader = new StreamReader(file))
				{
					// Read the content of the file and display it to the console
					while (!reader.EndOfStream)
					{
						string line = reader.ReadLine();
						Console.WriteLine(line);
						int.TryParse(line, out cnt);
					}
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("An error occurred: " + e.Message);
			}
			// A missing or unreadable index leaves cnt at 0, so the first slot used is 1; after
			// slot 10 it wraps back to 1.
			if (cnt >= 0 && cnt < mLogCount)
			{
				cnt++;
			}
			else if (cnt >= mLogCount)
			{
				cnt = 1;
			}
			try
			{
				// Create or open the file for writing using a StreamWriter
				using (StreamWriter writer = new StreamWriter(file))
				{
					// Write the integer to the file and display a success message to the console
					writer.Write(cnt);
					Console.WriteLine("File written successfully.");
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("An error occurred: " + e.Message);
			}

			return cnt;
		}

		public static List<string> FindFilesWithSubstring(string directory, string searchSubstring)
		{
			try
			{
				return Directory.GetFiles(directory)
					.Where(file => Path.GetFileName(file).StartsWith(searchSubstring))
					.ToList();
			}
			catch (Exception ex)
			{
				Console.WriteLine("An error occurred: " + ex.Message);
				return new List<string>();
			}
		}

		public bool CreateDirectoryRecursively(string path)
		{
			try
			{
				var s = path.Split('\\');
				for(int i=0;i<s.Length;i++)
				{
					// A drive root such as "C:" needs its trailing separator, or Path.Combine
					// would join the next part relative to the current folder on that drive.
					if (i == 0 && s[i].Contains(":"))
					{
						s[i] = s[i] + "\\";
					}
					else if (i == s.Length - 1)
					{
						// A last segment with a dot is taken as a file name and not created as a
						// folder.
						if (s[i].Contains(".")) 
						{
							// Is a file not folder
							return true;
						}
					}
					if (i > 0)
					{
						s[i] = System.IO.Path.Combine(s[i - 1], s[i]);
					}
					if (!Directory.Exists(s[i]))
					{
						// Create the directory if it does not exist
						Directory.CreateDirectory(s[i]);
					}
				}

				return true;
			}
			catch (Exception e)
			{
				// Something happen
				return false;
			}
		}
		public void readLogConfig()
		{
			string tmpfile = GetTempPath() + "briveria.cfg";

			if (!File.Exists(tmpfile))
			{
				return;
			}
			StreamReader sr = null;
			try
			{
				sr = new StreamReader(tmpfile);
				string s = sr.ReadLine();
				if (s != null && s.Length > 0 && s.CompareTo("file") == 0)
				{
					mDebug = true;

				}
				return;
			}
			catch (Exception e)
			{
			}
			finally
			{
				if (sr != null)
				{
					sr.Close();
				}
			}
			return;
		}
		public string GetTempPath()
		{
			String path;
			String special = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\";
			path = special + this.Project + "\\";
			CreateDirectoryRecursively(path);
			if (!path.EndsWith("\\"))
			{
				path += @"\";
			}

			return path;
		}
		public void leave()
		{
			if (mSW != null)
			{
				mSW.Close();
			}
		}
		/*
		 * 	isLoggerEnabled = true will enable the log recording. Please be noticed that enable
		 *  the log recording will cause performance and space issues.
		 *  
		 *	It is NOT recommended for enable the log recording in the release version.
		 */
		public void setLoggerEnabled(bool enable)
        {
			this.isLoggerEnabled = enable;
			// init() runs only on the first enable, because mLogPath stays null until then; later
			// calls just toggle the flag.
			if (isLoggerEnabled == true && mLogPath == null)
			{
				init();
			}

		}

		public void log(string msg)
		{
			if (this.isLoggerEnabled == false)
            {
				return;
            }

			// mDebug turns false after any write failure and stays false until init() sets up a
			// new file.
			if (mDebug == false)
			{
				return;
			}
			if (mCreateHandleOne)
			{
				try
				{
					string line = string.Format("{0:G}: {1}", DateTime.Now, msg);
					mSW.WriteLine(line);
					mSW.Flush();
				}
				catch (Exception ex)
				{
					mDebug = false;
					return;
				}
			}
			else
			{
				// must use local used.
				StreamWriter sw = null;
				try
				{
					sw = File.AppendText(mLogPath);
					string line = string.Format("{0:G}: {1}", DateTime.Now, msg);
					sw.WriteLine(line);
				}
				catch (Exception ex)
				{
					mDebug = false;
					return;
				}
				finally
				{
					if (sw != null)
					{
						sw.Close();
					}
				}
			}
			// because create one file every time, we need to check is is too big
			FileInfo f = new FileInfo(mLogPath);
			if ((f.Exists == true) && (f.Length > maxFileSize))
			{
				init();
			}
		}
	}

}
