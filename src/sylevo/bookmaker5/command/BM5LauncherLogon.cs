/*
 * Logon command sent by the launcher, carrying client details such as a version hash, IP, dongle
 * serial, an apps string and a user agent on top of what LogonCommand provides.
 */
using homegrown.server;

namespace sylevo.bookmaker5.command
{
    public class BM5LauncherLogon : LogonCommand
    {
        public string ClientVersionHash
        {
            get;
            set;
        }
        public string ClientIP
        {
            get;
            set;
        }
        public string DongleSerial
        {
            get;
            set;
        }
        public string Apps
        {
            get;
            set;
        }
        public string UserAgent
        {
            get;
            set;
        }

        /// <summary>
        /// Reports the Server availability flag; Execute is empty, so running this command does
        /// nothing in this class.
        /// </summary>
        public override CommandAvailabilityFlags Availability
        {
            get { return CommandAvailabilityFlags.Server; }
        }

        public override void Execute() { }
    }
}
