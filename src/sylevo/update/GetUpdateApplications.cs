/*
 * Looks up the update applications that a launcher may receive, keyed by DongleSerial, which must
 * be set before Execute runs. Execute resolves the serial to a registered client ID and collects
 * the types of that client's rights whose RightID is null. It then adds to Result each
 * UpdateApplication whose RightType is one of those types or is null.
 */
using System;
using System.Data;

using homegrown.command;
using homegrown.data;
using homegrown.server;
using homegrown.text;

namespace sylevo.update
{

	public class GetUpdateApplications : homegrown.server.Command
	{

		public override CommandAvailabilityFlags Availability
		{
			get { return CommandAvailabilityFlags.Client | CommandAvailabilityFlags.WebServices; }
		}

        private string dongleSerial;

        /// <summary>
        /// Die Seriennummer des Dongles des Launchers.
        /// </summary>
        public string DongleSerial
        {
            get { return dongleSerial; }
            set { dongleSerial = value; }
        }
		

		public override void Execute()
		{
			try
			{
			    Result.Clear();

				Storage.Open();

                // ReadScalar falls back to -1 when no client matches, so any ID of zero or below
                // ends as "Not authenticated".
                int id = (int)Storage.ReadScalar("SELECT ID FROM tRegisteredClient WHERE DongleSerial = " + Storage.FormatValue(dongleSerial), -1);
                if(id > 0)
                {
                    StringList types = new StringList(true);
                    IDataReader reader = Storage.GetReader(String.Format("SELECT Type FROM tRight WHERE RightID IS NULL AND ID IN (SELECT RightID FROM tClientRight WHERE RegisteredClientID = {0})", id));
                    while(reader.Read())
                        if(!reader.IsDBNull(0))
                            types.Add(reader[0].ToString());
                    reader.Close();

                    // With no right types the query is skipped, and the command still finishes
                    // with an empty Result.
                    if(types.Count > 0)
                    {
                        Query update = new Query("sylevo.update.UpdateApplication", true);
                        update.AdditionalQuery = "RightType IN (" + types.ToString(", ") + ") OR RightType IS NULL";
                        Result.AddList(Storage.SelectObjects(update));
                    }
                    
                    RaiseFinishedEvent();
                }
                else
					RaiseErrorEvent("Not authenticated");
			}
			catch(Exception e)
			{
				RaiseErrorEvent(e);
			}
			finally
			{
				// Runs after success, error and exception alike, so the storage opened above is
				// closed on each path.
				Storage.Close();
			}
		}

	}

}
