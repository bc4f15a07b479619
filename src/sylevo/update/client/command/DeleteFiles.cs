/*
 * Deletes files matching a wildcard mask in the target folder, or in a subfolder of it, as the
 * delete-files action of an update script.
 */
using System;
using System.IO;

using homegrown.util;

namespace sylevo.update.client.command
{
	public class DeleteFiles : BaseUpdateCommand
	{

		#region fields
		
		private string mask;
		
		private string subFolder;

		#endregion

		public string SubFolder
		{
			set	{subFolder = value;}
			get	{return subFolder;}
		}
		
		public string Mask
		{
			set	{mask = value;}
			get	{return mask;}
		}

		#region implementtaion of Command
		
		public override void Execute()
		{
			this.RaiseStartedEvent("Cleaning files");
			
			string folder = this.TargetFolder;
			if (!StringUtil.IsEmpty(subFolder))
			{
				folder = folder + "\\" + subFolder;
			}
			
			// Nothing is deleted when the mask is empty or the folder is missing; Finished is
			// raised in every case.
			if (!StringUtil.IsEmpty(mask) && Directory.Exists(folder))
			{
				try
				{
					string[] filesList = Directory.GetFiles(folder, mask);
					
					foreach(string filename in filesList)
					{
						File.Delete(filename);
					}
				}
				catch(Exception){}
			}
			
			this.RaiseFinishedEvent();
		}

		public override void Stop()
		{
		}
		#endregion
		public DeleteFiles()
		{
		}
		
		public DeleteFiles(string mask, string subfolder)
		{
			this.subFolder = subfolder;
			this.mask = mask;
		}
	}
}
