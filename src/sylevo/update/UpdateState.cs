/*
 * Lists the outcomes of an update request as consecutive values 0x00 to 0x0D, from up to date
 * through lookup, key, dongle and license failures.
 */
namespace sylevo.update
{
	public enum UpdateState
	{

		UpToDate							= 0x00,

		UpdateAvailable						= 0x01,

		UpdateServiceNotFound				= 0x02,

		UpdateNotFound						= 0x03,

		ClientNotAuthorized					= 0x04,

		NoCustomerFound						= 0x05,

		NoApplicationFound					= 0x06,

		UnexpectedError						= 0x07,

		GotUpdate							= 0x08,

		AppNotFound							= 0x09,

		BadKey								= 0x0A,

		DongleNotFound						= 0x0B,

		EvaluationPeriodEnded				= 0x0C,

		TrialLicenseExpired					= 0x0D,

	}
}
