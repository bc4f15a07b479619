/*
 * Copies the whole unpacked update tree into the target folder. It first collects every file
 * recursively while creating the matching target folders, then copies each file with overwrite and
 * reports progress per file.
 */
using System;
using System.IO;

using homegrown.command;
using homegrown.text;

namespace sylevo.update.client.command
{
	public class CopyUpdate : BaseUpdateCommand
	{
		private StringList fileList;

		#region private-functions

		private void copy()
		{
			for(int aIndex = 0; aIndex < fileList.Count; aIndex++)
			{
				string name = fileList[aIndex].Substring(this.UpdateFolder.Length);
				File.Copy(fileList[aIndex], string.Format("{0}{1}", this.TargetFolder, name), true);
				this.RaiseProgressedEvent(aIndex, "Files are being copied");
			}
		}

		

		private void fillList(string sourceDir)
		{
			string relativeDir = sourceDir.Substring(this.UpdateFolder.Length);
			if (!Directory.Exists(string.Format("{0}{1}", this.TargetFolder, relativeDir)))
			{
				Directory.CreateDirectory(string.Format("{0}{1}", this.TargetFolder, relativeDir));
			}
			foreach(string aFile in Directory.GetFiles(sourceDir, "*.*"))
			{
				fileList.Add(aFile);
			}
			foreach(string aSubDir in Directory.GetDirectories(sourceDir, "*.*"))
			{
				fillList(aSubDir);
			}
		}

		#endregion private-functions

		#region implementation of Command

		public override void Execute()
		{
			this.RaiseStartedEvent();
			try
			{
				fileList = new StringList();
				fillList(this.UpdateFolder);
				// Reported progress runs from 0 to Count-1 against this maximum.
				this.progressMax = fileList.Count;
				this.copy();
				this.RaiseFinishedEvent();
			}
			catch(Exception ex)
			{
				if (Logger.DefaultLogger != null)
				{
					Logger.DefaultLogger.Log("Error while copying update", ex);
				}
				this.RaiseErrorEvent(ex);
			}
		}

		public override void Stop()
		{
		}
		#endregion
	}
}
