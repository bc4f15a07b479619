/*
 * Command that runs an XSLT stylesheet file over a source XML file and writes the result to a
 * destination file. It reports start, two progress steps and finish through the base class events.
 */
using System.Xml.Xsl;
using homegrown.command;

namespace homegrown.xml
{
	public class Transfom: Command
	{
		protected XslTransform transform = new XslTransform();
		private string sourceFileName = "";
		public string SourceFileName
		{
			get{return sourceFileName;}
			set{sourceFileName = value;}
		}
		
		private string destinationFileName = "";
		public string DestinationFileName
		{
			get{return destinationFileName;}
			set{destinationFileName = value;}
		}

		private string xslFileName = "";
		public string XslFileName
		{
			get{return xslFileName;}
			set{xslFileName = value;}
		}

		public override void Execute()
		{
			RaiseStartedEvent(4, "");
			RaiseProgressedEvent(0, "loading xsl");
			// The stylesheet is reloaded on every Execute, so a changed XslFileName takes effect
			// on the next run. Stop does nothing, so a running transform is not interrupted.
			transform.Load(xslFileName);
			RaiseProgressedEvent(1, "transforming");
			transform.Transform(sourceFileName, destinationFileName);
			RaiseFinishedEvent();
		}
		
		public override void Stop()
		{}
	}
}
