using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Collections;

// This assembly is a  wrapper for the WIBUKey driver and allows the driver
// to be used by .NET applications and provides basic encryption and decryption
using WibuKeyLib;
using System.Security.Cryptography;

namespace sylevo.security
{
	/// <summary>
	/// Encrypts through a hardware key and checks whether one is present. Only the string methods
	/// encrypt.
	/// </summary>
	public class DongleCrypto : homegrown.cryptography.Crypto
	{
		public DongleCrypto()
		{
			
		}

		#region DLL Functions

        private const int WKB_QE_OPEN = 0x00000000; // open/close within query
        private const int WKB_QE_BOX = 0x00000010; // query Sentinel (HASP)
        private const int WKB_QE_MULTIENTRY = 0x00000020; 	// multiple entries can be requested 
        private const int WKB_QE_MASK = 0x000000f0; // trim reserved flags to the defined one(s)
        // additional control flag combinations
        private const int HWKB_LOCAL = 0x00000001; 	// access only local keys

        private const int WKB_OPEN_FIND = 0x00000000;	// searching
        private const int WKB_OPEN_ENTRY = 0x00000010;	// entry only searching
        private const int WKB_OPEN_MULTIFIND = 0x00000020;	// allow to find more than one key
        private const int WKB_OPEN_MASK = 0x000000f0;  // trim reserved flags to the defined one(s)

        // access via network is not allowed if the executable is not signed in any way
        private const int WKB_OPEN_NONETLIMIT = 0x00100000; // disallow network access without vaid code signing
        private const int WKB_OPEN_FLAGS = 0x00300000; // all access control flags
        private const int WKB_ACCESS_CODE = -1;

        private const int WKB_STDCTRL = 0x00000100;
        private const int WKB_VERSION2 = 1;

        [DllImport("WkWin64.dll", EntryPoint="WkbQueryEntry2")]
        private static extern int WkbQueryEntry2_64(int hwkbe, int flCtrl, ref WKBOPENENTRY pvDest, Int32 cbDest);

        [DllImport("WkWin64.dll", EntryPoint = "WkbOpen2")]
        private static extern int WkbOpen2_64(int hwkbsys, int flCtrl, string pszPort, int lFirmCode, int lUserCode, int pvCtrl);

        [DllImport("WkWin64.dll", EntryPoint = "WkbClose2")]
        private static extern int WkbClose2_64(int hwkbe);

        [DllImport("WkWin32.dll", EntryPoint = "WkbQueryEntry2")]
        private static extern int WkbQueryEntry2_32(int hwkbe, int flCtrl, ref WKBOPENENTRY pvDest, Int32 cbDest);

        [DllImport("WkWin32.dll", EntryPoint = "WkbOpen2")]
        private static extern int WkbOpen2_32(int hwkbsys, int flCtrl, string pszPort, int lFirmCode, int lUserCode, int pvCtrl);

        [DllImport("WkWin32.dll", EntryPoint = "WkbClose2")]
        private static extern int WkbClose2_32(int hwkbe);

        /// <summary>
        /// Each wrapper loads the native library matching the process bitness, since a process can
        /// load only DLLs of its own bitness.
        /// </summary>
        private static int WkbQueryEntry2(int hwkbe, int flCtrl, ref WKBOPENENTRY pvDest, Int32 cbDest) {
            if (Is64Bit) { 
                // switch to appropriate deployment
                return WkbQueryEntry2_64(hwkbe, flCtrl, ref pvDest, cbDest);
            } else {
                // switch to appropriate deployment
                return WkbQueryEntry2_32(hwkbe, flCtrl, ref pvDest, cbDest);
            }
        }

        private static int WkbOpen2(int hwkbsys, int flCtrl, string pszPort, int lFirmCode, int lUserCode, int pvCtrl) {
            if (Is64Bit) { 
                // switch to appropriate deployment
                return WkbOpen2_64(hwkbsys, flCtrl, pszPort, lFirmCode, lUserCode, pvCtrl);
            } else {
                // switch to appropriate deployment
                return WkbOpen2_32(hwkbsys, flCtrl, pszPort, lFirmCode, lUserCode, pvCtrl);
            }
        }

        private static int WkbClose2(int hwkbe) {
            if (Is64Bit) { 
                // switch to appropriate deployment
                return WkbClose2_64(hwkbe);
            } else {
                // switch to appropriate deployment
                return WkbClose2_32(hwkbe);
            }
        }

        private static bool Is64Bit {
            get { 
                return intptr_size == 8; 
            }
        }

        /// <summary>
        /// The IntPtr size is 8 in a 64-bit process and 4 in a 32-bit one.
        /// </summary>
        private static int intptr_size = Marshal.SizeOf(IntPtr.Zero);

        // Custom data type needed for DLL functions
       [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		private struct WKBSERIAL 
		{
			public int ulSerial;
			public short usMask;
			public short usReserved;
		}

        /// <summary>
        /// Field order and sizes must match the native layout. SizeConst fixes the inline string at
        /// 20 characters. Marshal.SizeOf of this struct is passed as cbDest.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct WKBOPENENTRY 
        {
			public int flCtrl;
			public int hwbsys; 
			public int lPort;
			public IntPtr pszPort;
			public WKBSERIAL wkbsr;
            
			public short usVersion;
			public short usEntry;
			public int ulFirmCode;
			public int ulUserCode;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
			public string Plain;
		}

        /// <summary>
        /// Keys have the form "firmCode_userCode", and each value counts cache hits since the last
        /// real device check.
        /// </summary>
        private static Hashtable htUserCodes = new Hashtable();

        private static bool checkDongle(int firmCode, int userCode, bool useCache)
        {
            String ht_key = firmCode.ToString() + "_" + userCode.ToString();

            // A cached success is reused at most 500 times. The 501st call queries the device
            // again, and a success there resets the count to 0.
            if (useCache)
            {
                // Entries are added only after a successful check, so failures are never cached.
                if (htUserCodes.ContainsKey(ht_key))
                {
                    lock (htUserCodes.SyncRoot)
                    {
                        int iCount = (int)htUserCodes[ht_key];
                        iCount++;
                        if (iCount <= 500)
                        {
                            htUserCodes[ht_key] = iCount;
                            return true;
                        }
                    }
                }
            }
            
            bool bRetVal = false;
            try
            {                
                // The device is opened and closed at once. Presence means a positive handle and a
                // successful close. Only local keys are searched.
                int KeyHandle = WkbOpen2(HWKB_LOCAL, HWKB_LOCAL | WKB_STDCTRL, "*", firmCode, userCode, 0);

                if ((KeyHandle > 0) && (WkbClose2(KeyHandle) > 0))
                {
                    // Found it!
                    lock (htUserCodes.SyncRoot)
                    {
                        htUserCodes[ht_key] = 0;
                    }
                    bRetVal = true;
                }

            }
            catch { }
            return bRetVal;
            
        }

        private static string currentDongleSerial = null;

		#endregion

        // Not implemented. Call Encrypt and Decrypt methods with string for key.
        public override byte[] DecryptBytes(byte[] b, string p)
        {
            return b;
        }

        // Not implemented. Call Encrypt and Decrypt methods with string for key.
        public override byte[] EncryptBytes(byte[] b, string p)
        {
            return b;
        }

        public override string Decrypt(string s, string p)
		{
			// Both overrides ignore p and use the standard user code.
			return Decrypt(s,p,(int)DongleCodes.UserCode);
		}

        public override string Encrypt(string s, string p)
        {
			return Encrypt(s,p,(int)DongleCodes.UserCode);
        }

		public static bool HasDongle() {
			return HasDongleWithUserCode((int)DongleCodes.UserCode);
		}

		public static bool HasDongle(bool useCache) 
		{
			return HasDongleWithUserCode((int)DongleCodes.UserCode, useCache);
		}

        public static bool HasServerDongle()
        {
            return HasDongleWithUserCode((int)DongleCodes.ServerUserCode);
        }

        public static bool HasServerDongle(bool useCache)
        {
            return HasDongleWithUserCode((int)DongleCodes.ServerUserCode, useCache);
        }

		public static bool HasPaymentDongle() {
			return HasDongleWithUserCode((int)DongleCodes.PaymentUserCode);
		}

		public static bool HasPaymentDongle(bool useCache) 
		{
			return HasDongleWithUserCode((int)DongleCodes.PaymentUserCode, useCache);
		}

		public static bool HasLicenseDongle()
		{
			// This checks the same user code as HasServerDongle.
			return HasDongleWithUserCode((int)DongleCodes.ServerUserCode);
		}

		public static bool HasLicenseDongle(bool useCache) 
		{
			return HasDongleWithUserCode((int)DongleCodes.ServerUserCode, useCache);
		}

		public static bool HasMultiVendorPaymentDongle() 
		{
			return HasDongleWithUserCode((int)DongleCodes.MultiVendorPaymentUserCode);
		}

		public static bool HasMultiVendorPaymentDongle(bool useCache) 
		{
			return HasDongleWithUserCode((int)DongleCodes.MultiVendorPaymentUserCode, useCache);
		}

		/// <summary>
		/// Overloads without useCache use the cache.
		/// </summary>
		public static bool HasDongleWithUserCode(int requestedUserCode) 
		{
			return HasDongleWithUserCode(requestedUserCode, true);
		}

		public static bool HasDongleWithUserCode(int requestedUserCode, bool useCache) 
		{
			return checkDongle((int)DongleCodes.FirmCode, requestedUserCode, useCache);
		}

        // Serial and Mask info returned by the Dongle is read only and not secure.
        // Info cannot be certified because it resides in memory and not on the dongle
        public static string DongleSerial() 
        {
            return DongleSerial(true);
        }

        // Serial and Mask info returned by the Dongle is read only and not secure.
        // Info cannot be certified because it resides in memory and not on the dongle
        public static string DongleSerial(bool useCache)
        {
            // Only a successful read stores the serial, so failures are retried on the next call.
            if ((useCache) && (currentDongleSerial != null))
            {
                return currentDongleSerial;
            }
            else 
            {
                int KeyHandle;
                int FirmCode = 0x68b; // Doesn't matter. We just want the Serial and Mask info returned
                int UserCode = (int)DongleCodes.UserCode; // doesn't matter
                WKBOPENENTRY we2;
                we2 = new WKBOPENENTRY();

                try 
                {
                    // Open the HardwareDevice for Access.
                    KeyHandle = WkbOpen2(HWKB_LOCAL, HWKB_LOCAL | WKB_STDCTRL, "*", FirmCode, UserCode, 0);

                    // Device failures return an empty string, while exceptions return null.
                    // Callers must handle both.
                    if (KeyHandle <= 0)
                        return string.Empty;
                
			        int result = WkbQueryEntry2(KeyHandle, WKB_STDCTRL, ref we2, Marshal.SizeOf(we2));

                    if (result <= 0)
                        return string.Empty;
                
			        if (WkbClose2(KeyHandle) > 0)
                    {
                        // The format is mask, then a dash, then serial. For example, mask 3 and
                        // serial 12345 give "3-12345".
                        currentDongleSerial = we2.wkbsr.usMask.ToString().Trim() + "-" + we2.wkbsr.ulSerial.ToString().Trim();
				        return currentDongleSerial;
                    }
                    else
				        return string.Empty;
                }
                catch 
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// p is unused, and u selects the user code. The driver's result text is returned as Base64
        /// of its UTF-16 bytes. Any failure returns an empty string.
        /// </summary>
        public string Encrypt(string s, string p, int u)
        {
            UnicodeEncoding UCE = new UnicodeEncoding();
            Wibukey key;
            try {
                key = new WibukeyClass();
                key.EncryptMode = 1; // 1 = DES; 0 = ElkSoft
                key.FirmCode = (int)DongleCodes.FirmCode;
                key.UserCode = u;
                key.TextData = s;
                key.Encrypt();
            }
            catch 
            {
                return "";
            }

            if (key.LastErrorCode != 0)
                return "";
            else
                return Convert.ToBase64String(UCE.GetBytes(key.TextData));
        }

		/// <summary>
		/// This reverses Encrypt: Base64, then UTF-16 text, then the driver. Bad Base64 or a driver
		/// error returns an empty string.
		/// </summary>
		public string Decrypt(string s, string p, int u) 
		{
			UnicodeEncoding UCE = new UnicodeEncoding();
            Wibukey key;
            try 
            {
                byte[] encBytes = Convert.FromBase64String(s);
                key = new WibukeyClass();
                key.EncryptMode = 1; // 1 = DES; 0 = ElkSoft
                key.FirmCode = (int)DongleCodes.FirmCode;
                key.UserCode = u;
                key.TextData = UCE.GetString(encBytes);
                key.Decrypt();
            }
            catch 
            {
                return "";
            }

            if (key.LastErrorCode != 0)
                return "";
            else
                return key.TextData;
		}
    }
}
