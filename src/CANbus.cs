/*
 * Declares managed bindings for a native CAN bus library: static extern methods that call into
 * VTC1010_CAN_Bus.dll, plus the enums and structs those calls exchange. Settings go in as plain
 * ints, while messages, filters and statistics pass by reference or as arrays. The field order and
 * widths of each struct decide how the native side reads the bytes.
 */
using System;
using System.Runtime.InteropServices;


namespace VTC1010_CAN_Bus_Utility
{


/// <summary>
/// Holds no instance state, so every call goes straight to the native library, which is loaded when
/// the first of these methods is invoked.
/// </summary>
internal class CANbus
{
	//-----------------------------------------------------------------------
	//       Call DLL for CAN Bus
	//-----------------------------------------------------------------------
	[DllImport ("VTC1010_CAN_Bus.dll" )]
	public static extern void CAN_Get_DLL_Version( ref int nMajorVersion, ref int nMinorVersion );

	[DllImport ("VTC1010_CAN_Bus.dll" )]
	public static extern int Library_Initial();

	[DllImport ("VTC1010_CAN_Bus.dll" )]
	public static extern void Library_Release();

	[DllImport ("VTC1010_CAN_Bus.dll" )]
	public static extern void CAN_Reset();

	/// <summary>
	/// Every parameter is an int, so the enums below must be cast when passed in.
	/// </summary>
	[DllImport ("VTC1010_CAN_Bus.dll" )]
	public static extern int CAN_Initial( int nBaudRate, int nListenMode, int nSelfTestMode );

	[DllImport ("VTC1010_CAN_Bus.dll" )]
	public static extern int CAN_Run();

	[DllImport ("VTC1010_CAN_Bus.dll" )]
	public static extern int CAN_Stop();

	/// <summary>
	/// Each filter call passes a pointer to the caller's struct, whose fields are all UInt32 and
	/// laid out in declaration order.
	/// </summary>
	[DllImport ("VTC1010_CAN_Bus.dll" )]
	public static extern void CAN_Single_Standard_Filter( ref can_rx_single_standard_filter_t filter );

	[DllImport ("VTC1010_CAN_Bus.dll" )]
	public static extern void CAN_Single_Extended_Filter( ref can_rx_single_extended_filter_t filter );

	[DllImport ("VTC1010_CAN_Bus.dll" )]
	public static extern void CAN_Dual_Filter( ref can_rx_dual_filter_t filter );

	[DllImport ("VTC1010_CAN_Bus.dll" )]
	public static extern int CAN_Transmission( ref can_msg_t msg );

	[DllImport ("VTC1010_CAN_Bus.dll" )]
	public static extern int CAN_Transmission_Block( ref can_msg_t msg );

	[DllImport ("VTC1010_CAN_Bus.dll" )]
	public static extern int CAN_Transmission_SelfReception( ref can_msg_t msg );

	[DllImport ("VTC1010_CAN_Bus.dll" )]
	public static extern int CAN_Abort_Transmission();

	[DllImport ("VTC1010_CAN_Bus.dll" )]
	public static extern int CAN_Receive( ref can_msg_t msg );

	[DllImport ("VTC1010_CAN_Bus.dll" )]
	public static extern int CAN_Receive_Block( ref can_msg_t msg );

	/// <summary>
	/// [Out] makes the marshaler copy element contents back from native memory after the call
	/// without sending them in.
	/// </summary>
	[DllImport ("VTC1010_CAN_Bus.dll" )]
	public static extern int CAN_Receive_Multiple( [ Out ] can_msg_t[] msg, UInt32 nCount );

	[DllImport ("VTC1010_CAN_Bus.dll" )]
	public static extern int CAN_Release_Receive_Buffer();

	[DllImport ("VTC1010_CAN_Bus.dll" )]
	public static extern int CAN_Error_Stats_Get( ref can_error_t can_error );

	[DllImport ("VTC1010_CAN_Bus.dll" )]
	public static extern int CAN_Stats_Get( ref can_status_t can_status );

	[DllImport ("VTC1010_CAN_Bus.dll" )]
	public static extern int CAN_Clear_Data_Overrun();
	//******************************************************************
	//       Define for CAN Bus
	//*******************************************************************

	public enum can_baud_t : int
	{
		/// <summary>
		/// Each member's value is the bit rate itself, so casting it to int gives the number passed
		/// as nBaudRate, for example CAN_BAUD_125000 gives 125000.
		/// </summary>
		CAN_BAUD_12500   =  12500,
		CAN_BAUD_12800   =  12800,
		CAN_BAUD_16000   =  16000,
		CAN_BAUD_20000   =  20000,
		CAN_BAUD_25000   =  25000,
		CAN_BAUD_31250   =  31250,
		CAN_BAUD_32000   =  32000,
		CAN_BAUD_40000   =  40000,
		CAN_BAUD_50000   =  50000,
		CAN_BAUD_62500   =  62500,
		CAN_BAUD_64000   =  64000,
		CAN_BAUD_80000   =  80000,
		CAN_BAUD_100000  = 100000,
		CAN_BAUD_125000  = 125000,
		CAN_BAUD_160000  = 160000,
		CAN_BAUD_200000  = 200000,
		CAN_BAUD_250000  = 250000,
		CAN_BAUD_400000  = 400000,
		CAN_BAUD_500000  = 500000,
		CAN_BAUD_1000000 = 1000000
	};

	/// <summary>
	/// Six UInt32 fields sit back to back as 24 bytes, passed by reference to CAN_Error_Stats_Get.
	/// </summary>
	public struct can_error_t
	{
		public UInt32 Direction;
		public UInt32 error_stat;
		public UInt32 error_segment;
		public UInt32 error_warning_limit;
		public UInt32 rx_err_cnt;
		public UInt32 tx_err_cnt;
	};

	/// <summary>
	/// No explicit values are given, so CAN_ACTIVE is 0 and CAN_LISTEN is 1 when cast for
	/// nListenMode.
	/// </summary>
	public enum can_listen_mode_t
	{
		CAN_ACTIVE,
		CAN_LISTEN
	};

	/// <summary>
	/// Mixed widths add padding under sequential layout: ide at offset 0, two pad bytes, id at 4,
	/// dlc at 8, data at 10 to 17, rtr at 18, for 20 bytes in all.
	/// </summary>
	public struct can_msg_t
	{
		public UInt16  ide;
		public UInt32  id;
		public UInt16  dlc;
		/// <summary>
		/// Data is marshaled as exactly eight inline bytes whatever dlc says, which is the largest
		/// classic CAN payload.
		/// </summary>
		[MarshalAs (UnmanagedType.ByValArray, SizeConst=8 )]
		public byte[] data;
		public UInt16 rtr;
	};

	/// <summary>
	/// Ten UInt32 fields make 40 bytes with no padding, so only the field order has to match the
	/// native definition.
	/// </summary>
	public struct can_rx_dual_filter_t
	{
		public UInt32 acr_filter1_id;
		public UInt32 acr_filter1_rtr;
		public UInt32 amr_filter1_id;
		public UInt32 amr_filter1_rtr;
		public UInt32 acr_filter2_id;
		public UInt32 acr_filter2_rtr;
		public UInt32 amr_filter2_id;
		public UInt32 amr_filter2_rtr;
		public UInt32 acr_data1;
		public UInt32 amr_data1;
	};

	public struct can_rx_single_extended_filter_t
	{
		public UInt32 acr_id;
		public UInt32 acr_rtr;
		public UInt32 amr_id;
		public UInt32 amr_rtr;
	};

	public struct can_rx_single_standard_filter_t
	{
		public UInt32 acr_id;
		public UInt32 acr_rtr;
		public UInt32 acr_data1;
		public UInt32 acr_data2;
		public UInt32 amr_id;
		public UInt32 amr_rtr;
		public UInt32 amr_data1;
		public UInt32 amr_data2;
	};


	/// <summary>
	/// CAN_NORMAL is 0 and CAN_SELFTEST is 1 when cast for nSelfTestMode.
	/// </summary>
	public enum can_self_test_mode_t
	{
		CAN_NORMAL,
		CAN_SELFTEST
	};

	/// <summary>
	/// Eight UInt16 fields take 16 bytes in declaration order and are passed by reference to
	/// CAN_Stats_Get.
	/// </summary>
	public struct can_status_t
	{
		public UInt16 BS;
		public UInt16 ES;
		public UInt16 TS;
		public UInt16 RS;
		public UInt16 TCS;
		public UInt16 TBS;
		public UInt16 DOS;
		public UInt16 RBS;
	};

}
}
