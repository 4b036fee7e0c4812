/* Stands in for the CAN bus controller's device driver: one controller alone on its bus, in memory. */
#include <stdint.h>
#include <string.h>
#include <sched.h>

typedef struct
{
	uint16_t ide;
	uint32_t id;
	uint16_t dlc;
	uint8_t data[ 8 ];
	uint16_t rtr;
} can_msg_t;

typedef struct
{
	uint32_t Direction, error_stat, error_segment, error_warning_limit, rx_err_cnt, tx_err_cnt;
} can_error_t;

typedef struct
{
	uint16_t BS, ES, TS, RS, TCS, TBS, DOS, RBS;
} can_status_t;

static volatile int running, count;
static int opened, configured, baud, listen, selftest, pending, completed, overrun, kind, head;
static uint32_t filter[ 10 ];	/* the fields in order; kind 1 single standard, 2 single extended, 3 dual */
static can_msg_t fifo[ 16 ];
static can_error_t err;

void CAN_Get_DLL_Version( int *major, int *minor )
{
	*major = 1;
	*minor = 0;
}

void CAN_Reset( void )
{
	running = pending = overrun = kind = head = count = 0;
	memset( &err, 0, sizeof err );
	err.error_warning_limit = 96;
}

int Library_Initial( void )
{
	opened = 1;
	configured = 0;
	CAN_Reset();
	return 1;
}

void Library_Release( void )
{
	opened = running = 0;
}

int CAN_Initial( int baud_rate, int listen_mode, int self_test_mode )
{
	if ( !opened || running )
		return 0;
	baud = baud_rate;
	listen = listen_mode;
	selftest = self_test_mode;
	configured = 1;
	return 1;
}

int CAN_Run( void )
{
	if ( !opened || !configured )
		return 0;
	running = 1;
	return 1;
}

int CAN_Stop( void )
{
	running = 0;
	return 1;
}

void CAN_Single_Standard_Filter( uint32_t *f )
{
	memcpy( filter, f, 8 * sizeof *f );
	kind = 1;
}

void CAN_Single_Extended_Filter( uint32_t *f )
{
	memcpy( filter, f, 4 * sizeof *f );
	kind = 2;
}

void CAN_Dual_Filter( uint32_t *f )
{
	memcpy( filter, f, 10 * sizeof *f );
	kind = 3;
}

/* Equal to acr in every bit where amr is 0. */
static int match( uint32_t value, uint32_t acr, uint32_t amr )
{
	return ( ( value ^ acr ) & ~amr ) == 0;
}

static int passes( const can_msg_t *m )
{
	const uint32_t *f = filter;
	switch ( kind )
	{
	case 1:
		return m->ide == 0 && match( m->id, f[ 0 ], f[ 4 ] ) && match( m->rtr, f[ 1 ], f[ 5 ] )
			&& match( m->data[ 0 ], f[ 2 ], f[ 6 ] ) && match( m->data[ 1 ], f[ 3 ], f[ 7 ] );
	case 2:
		return m->ide == 1 && match( m->id, f[ 0 ], f[ 2 ] ) && match( m->rtr, f[ 1 ], f[ 3 ] );
	case 3:
		return ( match( m->id, f[ 0 ], f[ 2 ] ) && match( m->rtr, f[ 1 ], f[ 3 ] ) && match( m->data[ 0 ], f[ 8 ], f[ 9 ] ) )
			|| ( match( m->id, f[ 4 ], f[ 6 ] ) && match( m->rtr, f[ 5 ], f[ 7 ] ) );
	}
	return 1;
}

/* No other node acknowledges, so only a self-test frame completes. */
static int transmit( const can_msg_t *m, int self_reception )
{
	if ( !running || listen || pending || m->dlc > 8 )
		return 0;
	completed = selftest;
	if ( !selftest )
	{
		pending = 1;
		err.Direction = 0;
		err.error_stat = 3;
		err.error_segment = 0x19;
		err.tx_err_cnt += 8;
	}
	else if ( self_reception && passes( m ) )
	{
		if ( count == 16 )
			overrun = 1;
		else
		{
			fifo[ ( head + count ) % 16 ] = *m;
			count++;
		}
	}
	return 1;
}

int CAN_Transmission( can_msg_t *m )
{
	return transmit( m, 0 );
}

int CAN_Transmission_Block( can_msg_t *m )
{
	return transmit( m, 0 ) && completed;
}

int CAN_Transmission_SelfReception( can_msg_t *m )
{
	return transmit( m, 1 );
}

int CAN_Abort_Transmission( void )
{
	pending = 0;
	return 1;
}

/* Takes the oldest frame into m, or drops it where m is NULL. */
int CAN_Receive( can_msg_t *m )
{
	if ( !count )
		return 0;
	if ( m )
		*m = fifo[ head ];
	head = ( head + 1 ) % 16;
	count--;
	return 1;
}

int CAN_Receive_Block( can_msg_t *m )
{
	while ( running && !count )
		sched_yield();
	return CAN_Receive( m );
}

int CAN_Receive_Multiple( can_msg_t *m, uint32_t n )
{
	uint32_t i = 0;
	while ( i < n && CAN_Receive( &m[ i ] ) )
		i++;
	return i;
}

int CAN_Release_Receive_Buffer( void )
{
	return CAN_Receive( NULL );
}

int CAN_Error_Stats_Get( can_error_t *e )
{
	*e = err;
	return 1;
}

int CAN_Stats_Get( can_status_t *s )
{
	can_status_t status = { err.tx_err_cnt > 255, err.tx_err_cnt >= err.error_warning_limit, pending, 0, completed, !pending, overrun, count > 0 };
	*s = status;
	return 1;
}

int CAN_Clear_Data_Overrun( void )
{
	overrun = 0;
	return 1;
}
