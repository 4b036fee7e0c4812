/*
 * Demonstrates the driver in self-test mode: it opens the library, prints the version, sets 500
 * kbit/s with a filter, sends three frames to itself, prints the frames received and the status
 * flags, then stops and releases the library.
 */
using System;

namespace VTC1010_CAN_Bus_Utility
{

// Sends itself three frames through a filter that drops one, and prints what comes back.
internal class Program
{
	static void Check( string call, int result )
	{
		// Zero marks a failed call, so the process exits with code 1 rather than running later
		// steps on a bad state.
		if ( result == 0 )
		{
			Console.WriteLine( call + " returned 0" );
			Environment.Exit( 1 );
		}
	}

	static void Main()
	{
		Check( "Library_Initial", CANbus.Library_Initial() );
		int major = 0, minor = 0;
		CANbus.CAN_Get_DLL_Version( ref major, ref minor );
		Console.WriteLine( $"Driver version {major}.{minor}" );
		Check( "CAN_Initial", CANbus.CAN_Initial( ( int )CANbus.can_baud_t.CAN_BAUD_500000, ( int )CANbus.can_listen_mode_t.CAN_ACTIVE, ( int )CANbus.can_self_test_mode_t.CAN_SELFTEST ) );
		// Bits set in an amr mask are ignored, so id 0x100 with mask 0xFF accepts 0x101 and 0x1A2
		// but not 0x203, and both data bytes pass whatever they hold.
		var filter = new CANbus.can_rx_single_standard_filter_t { acr_id = 0x100, amr_id = 0xFF, amr_data1 = 0xFF, amr_data2 = 0xFF };
		CANbus.CAN_Single_Standard_Filter( ref filter );
		Check( "CAN_Run", CANbus.CAN_Run() );
		foreach ( UInt32 id in new UInt32[] { 0x101, 0x1A2, 0x203 } )
		{
			// Only the first dlc = 2 bytes count; the first byte is the id's low byte, for example
			// 0xA2 for 0x1A2.
			var msg = new CANbus.can_msg_t { id = id, dlc = 2, data = new byte[] { ( byte )id, 0x55, 0, 0, 0, 0, 0, 0 } };
			Check( "CAN_Transmission_SelfReception", CANbus.CAN_Transmission_SelfReception( ref msg ) );
		}
		var received = new CANbus.can_msg_t[ 3 ];
		int count = CANbus.CAN_Receive_Multiple( received, 3 );
		foreach ( var msg in received[ ..count ] )
			Console.WriteLine( $"id 0x{msg.id:X} dlc {msg.dlc} data {BitConverter.ToString( msg.data, 0, msg.dlc )}" );
		var status = new CANbus.can_status_t();
		Check( "CAN_Stats_Get", CANbus.CAN_Stats_Get( ref status ) );
		Console.WriteLine( $"BS {status.BS} ES {status.ES} TS {status.TS} RS {status.RS} TCS {status.TCS} TBS {status.TBS} DOS {status.DOS} RBS {status.RBS}" );
		Check( "CAN_Stop", CANbus.CAN_Stop() );
		CANbus.Library_Release();
	}
}
}
