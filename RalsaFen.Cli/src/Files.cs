/*
 * Runs two console file commands selected by the request's command field. "upload" and "monitor"
 * loop until the process is stopped: every 5 seconds they walk a directory tree, POST each file as
 * multipart form data to the URL in DefaultHoxDbSvcUrl, then delete it or rename it to ".done".
 * "backup" mirrors a source tree into a destination tree in two passes. The first pass creates
 * folders and copies new or changed files, and the second removes destination entries whose source
 * counterpart no longer exists.
 */
using RalsaFen.Client.Common;
using Microsoft.Extensions.Configuration;
using System;

using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;

namespace RalsaFen.Cli
{
	public class Files : BaseCmd, ICmd
    {
		public Files(IHo hxsvc, IConfiguration config, IFactory fac) :
			base(hxsvc, config, fac)
		{
		}

		internal override BasicResponse _get(dynamic request)
		{
			throw new NotImplementedException();
		}

		internal override void _run(dynamic request)
		{
            try
            {
				// Any command other than the three handled below falls through and does nothing.
				string command = request.command.ToString();

				//simple case upload rest hox
				if (command == "upload" || command == "monitor")
				{
					//until ctrl+c is pressed
					while (true)
					{
						try
						{
							// The arguments are re-read on each pass. If ratainLimit is not
							// numeric, Convert throws, and the catch below prints the error so the
							// loop still continues.
							SearchFiles(request.dir.ToString(), request.delete.ToString(), Convert.ToInt32(request.ratainLimit.ToString()));
						}
						catch (Exception e)
						{
							Console.Write(e.Message);
						}
						Console.WriteLine("Waiting 5s");
						Thread.Sleep(5000);
					}
				}

				//simple case backup
				if (command == "backup")
				{
					// A missing property yields null here, which makes StartBackup prompt for that
					// path on the console.
					StartBackup(request.sourcePath?.ToString(), request.destinationPath?.ToString());
				}


			}
			catch
			{
				// Catches failures outside the polling loop, such as a request with no command.
				Util.Oops();
			}

			
		}

		internal void SearchFiles(string dir, string delete, int ratainLimit)
		{
			//search first on all subdirs before
			DirectoryInfo d = new DirectoryInfo(dir);
			// Recursion is depth-first, so subdirectories are handled before the files of this
			// directory.
			foreach (var dr in d.GetDirectories())
			{
				Console.WriteLine("Scanning subdir " + dr.FullName);
				SearchFiles(dr.FullName, delete, ratainLimit);
			}

			Console.WriteLine("Starting dir " + d.FullName);
			int i = 0;
			// At most 50 files per directory per pass are uploaded, and the rest are picked up on
			// a later pass. Renamed ".done" files are excluded so they are not sent again.
			foreach (FileInfo fl in d.GetFiles("*.*").Where(fl => !fl.Name.EndsWith(".done")).Take(50))
			{
				// The folder sent is only the name of the immediate directory, not its full path.
				if (UploadUsingRest(_config["DefaultHoxDbSvcUrl"], fl.FullName, d.Name))
				{
					// Only "y", in any case, deletes the file; any other value renames it.
					if (delete.ToLower().Equals("y"))
					{
						File.Delete(fl.FullName);
					}
					else
					{
						File.Move(fl.FullName, fl.FullName + ".done");
					}

					Console.WriteLine($"File {fl.FullName} uploaded successfully. Deleted [{delete}]. File {i}");
					i++;
				}
				else
				{
					Console.WriteLine($"Error uploading file {fl.FullName}");
				}
			}

			//limit the number of files to keep
			if (ratainLimit > 0 && delete.ToLower().Equals("y") && i > 0)
			{

				// Trimming needs a positive limit, delete set to "y" and at least one upload in
				// this directory. The count includes every file, ".done" ones too.
				int totalFiles = d.GetFiles("*.*").Count();

				if (totalFiles > ratainLimit)
				{
					i = 0;
					foreach (var fl in d.GetFiles("*.*"))
					{
						// The first totalFiles - ratainLimit entries in GetFiles order are
						// deleted. For example, 12 files with a limit of 10 deletes the first 2.
						if(i < totalFiles - ratainLimit) { 
							File.Delete(fl.FullName);
							i++;
						}
					}
				}
			}

		}
		/// <summary>
		/// Returns false on a non-success status. Exceptions, such as an unreadable file or a bad
		/// URL, reach _run's inner catch and end that pass.
		/// </summary>
		internal bool UploadUsingRest(string siteurl, string filePath, string folder)
		{
				using (var client = new HttpClient())
				{
					using (var formData = new MultipartFormDataContent())
					{

						client.BaseAddress = new Uri(siteurl);
						Console.WriteLine("opening file " + filePath);

						var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
						Console.WriteLine($"File lenght {fileStream.Length}");
						// The name follows the last directory separator of this machine.
						int lastSeparator = filePath.LastIndexOf(Path.DirectorySeparatorChar);
						string fileName = filePath.Substring(lastSeparator + 1);
						fileStream.Position = 0;

						var fileContent = new StreamContent(fileStream);
						formData.Add(fileContent, "file", fileName);
						// The secret and folder go out as headers on the form content, not on the
						// request.
						formData.Headers.Add("secret", _config["HoxDbApiSecret"]);
						formData.Headers.Add("folder", folder);

						// Blocks on the asynchronous call; the body is printed whatever the status
						// is.
						var response = client.PostAsync("/Home/Upload", formData).Result;
						Console.WriteLine(response.Content.ReadAsStringAsync().Result);
						if (!response.IsSuccessStatusCode)
						{
							return false;
						}

					}
				}
			
			return true;
		}

        private void StartBackup(string sourcePath, string destinationPath)
        {
            var dateTime = DateTime.Now;
			int count = 0;
			int countCopy = 0;
			int countDel = 0;

			Console.WriteLine(" ----  Starting the Backup operation ----" );
            Console.WriteLine(" => Source Path: " );
            // A path is read from the console only when none was supplied.
            if (string.IsNullOrEmpty(sourcePath))
                sourcePath = Console.ReadLine();
            Console.WriteLine(" => Destination Path: ");
            if (string.IsNullOrEmpty(destinationPath))
                destinationPath = Console.ReadLine();

            // Adding the trailing separator makes the later string Replace swap the whole root
            // prefix.
            if (!sourcePath.EndsWith(Path.DirectorySeparatorChar)) sourcePath += Path.DirectorySeparatorChar;
            if (!destinationPath.EndsWith(Path.DirectorySeparatorChar)) destinationPath += Path.DirectorySeparatorChar;

            // Copying runs before the delete pass, and the counters accumulate by reference across
            // the recursion.
            BackupNewFiles(sourcePath, sourcePath, destinationPath, ref count, ref countCopy);

            Console.WriteLine(" ----  Verifying deleted files ----");

            DeleteDeletedFiles(sourcePath, sourcePath, destinationPath, ref countDel);
            
            Console.WriteLine("");
			Console.WriteLine("");
            Console.WriteLine(" => " + count + " files found on folder");
            Console.WriteLine("");
            Console.WriteLine(" => " + countCopy + " files copied");
            Console.WriteLine("");
            Console.WriteLine(" => " + countDel + " files deleted");
            Console.WriteLine("");
            Console.WriteLine(" => in " + (DateTime.Now - dateTime).TotalSeconds + " seconds");
        }

		private void BackupNewFiles(string dir, string sourcePath, string destPath, ref int count, ref int countCopy)
		{
			try
			{
				// Destination paths come from replacing the source prefix in the string, which is
				// why both roots get a trailing separator first.
				var destDir = new DirectoryInfo(dir.Replace(sourcePath, destPath));
				if (!destDir.Exists)
					destDir.Create();

				foreach (string subdir in Directory.GetDirectories(dir))
				{
					var destSubdir = new DirectoryInfo(subdir.Replace(sourcePath, destPath));
					if (!destSubdir.Exists)
						destSubdir.Create();

					// Any path containing ".git" is skipped, but its destination folder has
					// already been created above.
					if (!subdir.Contains(".git"))
					{
						BackupNewFiles(subdir, sourcePath, destPath, ref count, ref countCopy);
					}
					else
					{
						Console.WriteLine("Ignoring " + subdir);
					}

				}

				foreach (string file in Directory.GetFiles(dir))
				{
					FileInfo f1 = new FileInfo(file);
					FileInfo f2 = new FileInfo(file.Replace(sourcePath, destPath));
					// A missing destination file reports a different LastWriteTime from the
					// source, so the condition short-circuits before Length is read and the file
					// is copied.
					if (f2 == null || f1.LastWriteTime != f2.LastWriteTime || f1.Length != f2.Length)
					{
						File.Copy(f1.FullName, f2.FullName, true);
						countCopy++;
					}

					count++;
				}
			}
			catch (Exception e)
			{
				// An error stops this directory only; the caller carries on with its siblings.
				Console.WriteLine(dir + " : create " + e);
			}
		}

		private void DeleteDeletedFiles(string dir, string sourcePath, string destPath, ref int countDel)
		{
			try
			{
				var destDir = new DirectoryInfo(dir.Replace(sourcePath, destPath));
				// If the source directory is gone, the whole destination copy is removed. countDel
				// adds only its top-level files.
				if (!(new DirectoryInfo(dir).Exists))
				{
					countDel += destDir.GetFiles().Length;
					destDir.Delete(true);
					return;
				}

				foreach (string destSubdir in Directory.GetDirectories(dir.Replace(sourcePath, destPath)))
				{
					var destSubdirInfo = new DirectoryInfo(destSubdir);

					// A destination subdirectory without a source counterpart is deleted
					// recursively, and only its direct files are counted.
					if (!(new DirectoryInfo(destSubdir.Replace(destPath, sourcePath)).Exists))
					{
						countDel += destSubdirInfo.GetFiles().Length;
						destSubdirInfo.Delete(true);
					}
					else
					{
						DeleteDeletedFiles(destSubdir, sourcePath, destPath, ref countDel);
					}
				}

				foreach (string file in Directory.GetFiles(dir.Replace(sourcePath, destPath)))
				{
					FileInfo f1 = new FileInfo(file.Replace(destPath, sourcePath));
					FileInfo f2 = new FileInfo(file);
					// Destination files whose source file no longer exists are deleted one by one.
					if (!f1.Exists)
					{
						File.Delete(f2.FullName);
						countDel++;
					}
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(dir + " : del " + e);
			}
		}




		internal override SearchResult _search(dynamic request)
		{
			throw new NotImplementedException();
		}

	}
}
