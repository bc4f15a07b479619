namespace sylevo.security
{
	/// <summary>
	/// Firm and user codes the dongle checks ask for. UserCode (101) is the launcher's and client's
	/// code; the other values only tell the codes apart, as no dongle can be had here.
	/// </summary>
	public enum DongleCodes
	{
		FirmCode = 1,
		UserCode = 101,
		ServerUserCode = 102,
		PaymentUserCode = 103,
		MultiVendorPaymentUserCode = 104
	}
}
