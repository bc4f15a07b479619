/*
 * Holds a file name and an update application name as strings.
 */
namespace sylevo.update
{
	public class UpdateFile
	{
        private string fileName;

        private string updateApplication;

        public UpdateFile()
        { }
		
	}

}
