/*
 * Tests the CANbus wrapper through xUnit facts, each of which calls the driver in sequence and
 * asserts its 1-or-0 results. Start opens the library, configures 500 kbit/s and runs, and tests
 * call it again to reset midway. Echo checks a filter or a frame's fields by sending with self
 * reception and reading back one frame.
 */
using System;
using Xunit;
using static VTC1010_CAN_Bus_Utility.CANbus;

namespace VTC1010_CAN_Bus_Utility
{

// The driver's state is one: one class, so no test runs in parallel.
public class CANbusTests
{
	const can_self_test_mode_t SelfTest = can_self_test_mode_t.CAN_SELFTEST;

	static can_msg_t Frame( UInt16 ide, UInt32 id, byte data1 = 0 )
	{
		return new can_msg_t { ide = ide, id = id, dlc = 1, data = new byte[] { data1, 0, 0, 0, 0, 0, 0, 0 } };
	}

	/// <summary>
	/// An omitted listen argument passes the enum's zero value.
	/// </summary>
	static int Initial( can_self_test_mode_t mode, can_listen_mode_t listen = default )
	{
		return CAN_Initial( ( int )can_baud_t.CAN_BAUD_500000, ( int )listen, ( int )mode );
	}

	static void Start( can_self_test_mode_t mode = SelfTest )
	{
		Library_Initial();
		Initial( mode );
		CAN_Run();
	}

	// The fields of msg sent with self reception as received, or null.
	static string Echo( can_msg_t msg )
	{
		CAN_Transmission_SelfReception( ref msg );
		var got = new can_msg_t();
		// A result of 1 means a frame was read; all eight data bytes are shown, for example "0 7FF
		// 8 0 01-02-03-04-05-06-07-08".
		return CAN_Receive( ref got ) == 1 ? $"{got.ide} {got.id:X} {got.dlc} {got.rtr} {BitConverter.ToString( got.data )}" : null;
	}

	[Fact]
	public void OpensReadsVersionAndCloses()
	{
		Assert.Equal( 1, Library_Initial() );
		// minor starts at 9 so the assertion proves the call overwrote it.
		int major = 0, minor = 9;
		CAN_Get_DLL_Version( ref major, ref minor );
		Assert.Equal( ( 1, 0 ), ( major, minor ) );
		Library_Release();
		Assert.Equal( 0, Initial( SelfTest ) );
	}

	[Fact]
	public void ConfiguresAndResets()
	{
		Start();
		// Configuring while running is expected to fail, and CAN_Reset to discard the queued frame
		// and allow configuring again.
		Assert.Equal( 0, Initial( SelfTest ) );
		var msg = Frame( 0, 1 );
		CAN_Transmission_SelfReception( ref msg );
		CAN_Reset();
		Assert.Equal( 0, CAN_Receive( ref msg ) );
		Assert.Equal( 1, Initial( SelfTest, can_listen_mode_t.CAN_LISTEN ) );
		CAN_Run();
		// A listen-mode controller is expected to refuse to transmit.
		Assert.Equal( 0, CAN_Transmission( ref msg ) );
	}

	[Fact]
	public void StartsAndStops()
	{
		Library_Initial();
		Assert.Equal( 0, CAN_Run() );
		Initial( SelfTest );
		Assert.Equal( 1, CAN_Run() );
		Assert.Equal( 1, CAN_Stop() );
		var msg = Frame( 0, 1 );
		Assert.Equal( 0, CAN_Transmission( ref msg ) );
	}

	[Fact]
	public void FiltersKeepOnlyMatchingFrames()
	{
		Start();
		// The low four id bits are masked, so 0x12F matches 0x120, while data byte one must equal
		// 0xAA and an extended frame (ide 1) is rejected.
		var single = new can_rx_single_standard_filter_t { acr_id = 0x120, amr_id = 0xF, acr_data1 = 0xAA };
		CAN_Single_Standard_Filter( ref single );
		Assert.NotNull( Echo( Frame( 0, 0x12F, 0xAA ) ) );
		Assert.Null( Echo( Frame( 0, 0x12F, 0xAB ) ) );
		Assert.Null( Echo( Frame( 1, 0x12F, 0xAA ) ) );
		// 0x1ABCDE42 differs from the acceptance id only in the masked low byte; 0x1ABCDF42 also
		// differs in bit 8.
		var extended = new can_rx_single_extended_filter_t { acr_id = 0x1ABCDE00, amr_id = 0xFF };
		CAN_Single_Extended_Filter( ref extended );
		Assert.NotNull( Echo( Frame( 1, 0x1ABCDE42 ) ) );
		Assert.Null( Echo( Frame( 1, 0x1ABCDF42 ) ) );
		var dual = new can_rx_dual_filter_t { acr_filter1_id = 0x100, acr_data1 = 7, acr_filter2_id = 0x200 };
		CAN_Dual_Filter( ref dual );
		Assert.NotNull( Echo( Frame( 0, 0x100, 7 ) ) );
		Assert.NotNull( Echo( Frame( 0, 0x200, 9 ) ) );
		Assert.Null( Echo( Frame( 0, 0x100, 9 ) ) );
	}

	[Fact]
	public void TransmitsWholeFramesAndAborts()
	{
		Start();
		var msg = new can_msg_t { id = 0x7FF, dlc = 8, data = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 } };
		Assert.Equal( "0 7FF 8 0 01-02-03-04-05-06-07-08", Echo( msg ) );
		msg = Frame( 1, 0x1FFFFFFF, 9 );
		msg.rtr = 1;
		Assert.Equal( "1 1FFFFFFF 1 1 09-00-00-00-00-00-00-00", Echo( msg ) );
		Assert.Equal( 1, CAN_Transmission_Block( ref msg ) );
		// The data array must hold eight bytes; a four-byte array throws ArgumentException.
		var shortData = new can_msg_t { data = new byte[ 4 ] };
		Assert.Throws<ArgumentException>( () => CAN_Transmission( ref shortData ) );
		Start( can_self_test_mode_t.CAN_NORMAL );
		// In normal mode both sends are expected to return 0 until CAN_Abort_Transmission, after
		// which a send returns 1.
		Assert.Equal( ( 0, 0 ), ( CAN_Transmission_Block( ref msg ), CAN_Transmission( ref msg ) ) );
		CAN_Abort_Transmission();
		Assert.Equal( 1, CAN_Transmission( ref msg ) );
	}

	[Fact]
	public void ReceivesOneBlockingSeveralAndReleases()
	{
		Start();
		var msg = Frame( 0, 1 );
		for ( ; msg.id <= 4; msg.id++ )
			CAN_Transmission_SelfReception( ref msg );
		// With ids 1 to 4 queued, CAN_Receive reads 1, the release discards the next frame, and
		// the blocking read gets 3 into msg, leaving only 4.
		Assert.Equal( ( 1, 1, 1 ), ( CAN_Receive( ref msg ), CAN_Release_Receive_Buffer(), CAN_Receive_Block( ref msg ) ) );
		var several = new can_msg_t[ 2 ];
		Assert.Equal( 1, CAN_Receive_Multiple( several, 2 ) );
		Assert.Equal( ( 3u, 4u ), ( msg.id, several[ 0 ].id ) );
		Assert.Equal( 0, CAN_Release_Receive_Buffer() );
		CAN_Stop();
		// After CAN_Stop a blocking receive returns 0 instead of waiting.
		Assert.Equal( 0, CAN_Receive_Block( ref msg ) );
	}

	[Fact]
	public void ReportsErrorsStatusAndOverrun()
	{
		Start( can_self_test_mode_t.CAN_NORMAL );
		var msg = Frame( 0, 1 );
		CAN_Transmission( ref msg );
		var error = new can_error_t();
		var status = new can_status_t();
		Assert.Equal( ( 1, 1 ), ( CAN_Error_Stats_Get( ref error ), CAN_Stats_Get( ref status ) ) );
		Assert.Equal( ( 0x19u, 8u, 1, 0 ), ( error.error_segment, error.tx_err_cnt, status.TS, status.TBS ) );
		Start();
		// Seventeen unread frames are expected to overrun the receive side, setting DOS and RBS
		// until CAN_Clear_Data_Overrun.
		for ( int i = 0; i < 17; i++ )
			CAN_Transmission_SelfReception( ref msg );
		CAN_Stats_Get( ref status );
		Assert.Equal( ( 1, 1 ), ( status.DOS, status.RBS ) );
		CAN_Clear_Data_Overrun();
		CAN_Stats_Get( ref status );
		Assert.Equal( 0, status.DOS );
	}
}
}
