/*
 * Two enums list subsystem facilities and severity levels, each numbered from zero upward.
 */
namespace TORLAFEN.API
{
	enum Facility
	{
		None = 0,
		Cfg,
		Client,
		Core,
		OrdPipe,
		MrkPipe,
		MsgPipe,
		AccPipe,
		Cache,
		SQLDB,
        Gate
	}

	enum Severity
	{
		N_A = 0,
		Dbg,
		Inf,
		Wrn,
		Err,
		Crt,
	}
}
