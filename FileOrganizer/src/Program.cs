/*
 * Sorts the files directly inside a typed-in directory into subfolders by extension. Each pass of
 * the outer loop takes the extension of the first listed file, moves every file with that
 * extension into one folder, then lists the directory again. Passes repeat until no file is left
 * to move, and files whose move failed are named at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace FileOrganizer
{
	class Program
	{
		static void Main(string[] args)
		{
			Console.WriteLine("Go ahead and enter the file directory that you wish to clean!");
			string path = Console.ReadLine();
			string[] filePaths = Directory.GetFiles(@path);
			string filePathDir = path;
			int FilesMovedCounterNum = 0;
			int FilesMovedMax = 0;
			string[] filePathsMovingToBig = new string[filePaths.Length+1];
			string[] filePathsMovingToSmall = new string[filePaths.Length+1];
			string checkCurrentExtension = "";
			// null until a pass takes its first file, so "" (no extension) is an extension too.
			string currentWorkingExtension = null;
			List<string> failedPaths = new List<string>();

			int ArrayNumForLarge = 0;
			int ArrayNumForSmall = 0;

			FilesMovedMax = filePaths.Length;
			Console.WriteLine(FilesMovedCounterNum.ToString() + "/" + FilesMovedMax.ToString());
			Console.ReadLine();
			// An empty listing becomes the sentinel array whose first entry is "", which stops the
			// while loop before any pass runs.
			if (filePaths.Length == 0)
			{
				filePaths = new string[] { "", "" };
			}
			while (filePaths[0] != "")
			{
				foreach (string file in filePaths)
				{
					//go through all files enumerating through to find all there different extensions
					checkCurrentExtension = Path.GetExtension(@file);
					if (currentWorkingExtension == null)
					{
						currentWorkingExtension = checkCurrentExtension;
					}
					// Splits the listing: files with the current extension go to the Big array to
					// be moved this pass, and all others go to Small.
					if (currentWorkingExtension == checkCurrentExtension)
					{

						filePathsMovingToBig[ArrayNumForLarge] = file;
						ArrayNumForLarge++;

					}
					if (currentWorkingExtension != checkCurrentExtension)
					{
						filePathsMovingToSmall[ArrayNumForSmall] = file;
						ArrayNumForSmall++;
					}
				}

				// For example, path C:\in and extension .txt give C:\in\.txtFile; files with no
				// extension go to C:\in\File.
				filePathDir = path + Path.DirectorySeparatorChar + currentWorkingExtension + "File";
				if (!File.Exists(@filePathDir))
				{
					Directory.CreateDirectory(@filePathDir);
				}
				for (int i = 0; i < filePaths.Length; i++)
				{
					filePaths[i] = filePathsMovingToSmall[i];
				}

					for (int indexToKnow = 0; indexToKnow < filePathsMovingToBig.Length-1; indexToKnow++)
					{
						if (!string.IsNullOrEmpty(filePathsMovingToBig[indexToKnow]))
						{
							try
							{
								string newFilePathWO = "";
								// Keeps only the text after the last separator, so newFilePathWO
								// ends up as the bare file name.
								foreach (char letter in filePathsMovingToBig[indexToKnow])
								{

									if (letter != Path.DirectorySeparatorChar)
									{
										newFilePathWO = newFilePathWO + letter;
									}
									if (letter == Path.DirectorySeparatorChar)
									{
										newFilePathWO = null;
									}
								}
								// Tracing C:\in\a.txt gives the destination C:\in\.txtFile\a.txt.
								// File.Move throws if that name already exists there, so a clash
								// ends up in failedPaths.
								filePathDir = filePathDir + Path.DirectorySeparatorChar + newFilePathWO;
								File.Move(filePathsMovingToBig[indexToKnow], filePathDir);
								FilesMovedCounterNum++;
								Console.Clear();
								Console.WriteLine(FilesMovedCounterNum.ToString() + "/" + FilesMovedMax.ToString());
								// Resets the folder path because the line above appended this
								// file's name to it.
								filePathDir = path + Path.DirectorySeparatorChar + currentWorkingExtension + "File";
								filePathsMovingToBig[indexToKnow] = null;
							}
							catch
							{
								// A failed move is skipped; the file stays in place, is left out of
								// the next listings and is named at the end.
								filePathDir = path + Path.DirectorySeparatorChar + currentWorkingExtension + "File";
								failedPaths.Add(filePathsMovingToBig[indexToKnow]);
								filePathsMovingToBig[indexToKnow] = null;
							}
						}
					}

				for (int j = 0; j < filePaths.Length-1; j++)
				{
					filePaths[j] = null;
				}
				for (int j = 0; j < filePathsMovingToSmall.Length-1; j++)
				{
					filePathsMovingToSmall[j] = null;
				}

				// Listing the directory again drops the files that were moved. Files that failed
				// must be filtered out, or they would head every later listing and the loop would
				// never end.
				filePaths = Array.FindAll(Directory.GetFiles(path), file => !failedPaths.Contains(file));

				currentWorkingExtension = null;
				checkCurrentExtension = "";
				ArrayNumForSmall = 0;
				ArrayNumForLarge = 0;

				if (filePaths.Length == 0)
				{
					filePaths = new string[] { "", "" };
				}
			}

			Console.WriteLine(failedPaths.Count == 0 ? "All files moved!" : "Could not move: " + string.Join(", ", failedPaths));
			Console.ReadLine();
		}
	}
}
