/*
 * An XML document subclass that stores a settable tidy path; LoadHtml empties the document through
 * RemoveAll.
 */
namespace homegrown.html
{
	public class Document : xml.Document
	{
		private string tidyPath = "";

		public string TidyPath
		{
			get { return tidyPath; }
			set { tidyPath = value; }
		}

	    public Document() : base()
	    {
            
	    }
        
        public void LoadHtml(string s)
        {
            RemoveAll();
        }
        

    }
}
