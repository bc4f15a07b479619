/*
 * Default SMTP port numbers: 25 for plain connections and 465 for implicit TLS.
 */
namespace homegrown.net.mail
{
    public class MailConstants
    {
        public static readonly int DefaultPort = 25;
        public static readonly int DefaultSecurePort = 465;
    }
}
