using System;

using homegrown.data;
using homegrown.util;

namespace sylevo.update
{
    public class UpdateCustomerApplication : homegrown.data.Object
    {

        private UpdateVersion version = new UpdateVersion();
        
        /// <summary>
        /// Die Versionsinformation der Datei.
        /// </summary>
        public UpdateVersion Version
        {
            get { return version; }
            set { version = value; }
        }
        
        private UpdateApplication application;

        /// <summary>
        /// Die dem System hinzugefügte Anwendung.
        /// </summary>
        public UpdateApplication Application
        {
            get { return application; }
            set { application = value; }
        }

        /// <summary>
        /// -1 marks a customer that has not been assigned.
        /// </summary>
        private Int32 customerID = -1;

        /// <summary>
        /// Der Schlüssel (ID) des Kunden.
        /// </summary>
        public Int32 CustomerID
        {
            get { return customerID; }
            set { customerID = value; }
        }

        private string customerNumber;

        /// <summary>
        /// Die Nummer des Kunden.
        /// </summary>
        public string CustomerNumber
        {
            get { return customerNumber; }
            set { customerNumber = value; }
        }

        private string downloadUrl;

        /// <summary>
        /// Die Adresse zum Download der Aktualisierung.
        /// </summary>
        public string DownloadUrl
        {
            // Builds "customer/key.update", e.g. customer "4711" and key "abc" give
            // "4711/abc.update". Returns null if the customer number, the application or its key
            // is missing.
            get { return (!StringUtil.IsEmpty(customerNumber) && application != null && !StringUtil.IsEmpty(application.ApplicationKey)) ? String.Format("{0}/{1}.update", customerNumber, application.ApplicationKey) : null; }
        }
        
    }

}
