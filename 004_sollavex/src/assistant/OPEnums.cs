/*
 * Small byte-sized protocol enums plus two flag sets; OPRights defines only None, and
 * OPFileOptions defines only None and opGZipData.
 */
using System;

namespace sollavex.assistant
{
	public enum OPNotificationType : byte
	{
		Add = 1, Update = 2, DeletedRecord = 3
	}

	public enum OPPBXCommands : byte
	{
		MakeCall = 1, Answer = 2, Drop = 3, Conference = 4
	}

	public enum OPUserStatus : byte
	{
		Available = 0, Away = 1, OutOfOffice = 2, Custom1 = 3, Custom2 = 4
	}

	public enum OPQueueStatus : byte
	{
		LoggedOut = 0, LoggedIn = 1
	}

	[Flags]
	public enum OPRights : int
	{
		None = 0
	}

	[Flags]
	public enum OPFileOptions : int
	{
		/// <summary>
		/// opGZipData is bit 1, so it can be combined with other options by OR.
		/// </summary>
		None = 0, opGZipData = 1
	}
}
