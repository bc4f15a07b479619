/*
 * Names SQL Server data types with numeric type codes, so a code can be cast to a named member.
 */
using System;
using System.Data.SqlClient;

namespace homegrown.data.sql {
	// c:\Program Files\SQL Server\80\Tools\Binn\Schemas\sqlserver\2003\02\sqltypes.xsd
	public enum SqlType2 {
		BigInt = 0x7f,
		Binary = 0xad,
		Bit = 104,
		Char = 0xaf,
		DateTime = 0x3d,
		Decimal = 0x6a,
		Float = 0x3e,
		Image = 0x22,
		Int = 0x38,
		Money = 60,
		NChar = 0xef,
		NText = 0x63,
		Numeric = 0x6c,
		NVarChar = 0xe7,
		Real = 0x3b,
		SmallDateTime = 0x3a,
		SmallInt = 0x34,
		SmallMoney = 0x7a,
		SqlVariant = 0x62,
		/// <summary>
		/// SysName has the same code as NVarChar, 0xe7, so casting that code to SqlType2 cannot
		/// tell the two apart.
		/// </summary>
		SysName = 0xe7,
		Text = 0x23,
		TimeStamp = 0xbd,
		TinyInt = 0x30,
		UniqueIdentifier = 0x24,
		VarBinary = 0xa5,
		VarChar = 0xa7
	}

}
