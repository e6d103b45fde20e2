/*
 * Writes objects into one stream with the project's serialization writer and reads them back in
 * order. The tests check that subclasses, nulls, lists, attached data and UTC times survive the
 * round trip, and that the reader refuses types it does not accept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using sollavex.assistant;
using sollavex.sip;
using Xunit;

namespace sollavex.tests.Library
{
	public class SerializationTests
	{
		[Fact]
		public void PhoneSystemEventRoundTripsWithSubclassesNullsAndLists()
		{
			// Source and connected parties are different subclasses, with some members left null
			// and one group list set.
			OPActiveConnection conn = new OPActiveConnection
			{
				CallID = 42,
				SourceDN = new OPExtension { Number = "101", Name = "Ann", LastName = null, UserStatus = OPUserStatus.Away, Groups = new List<OPGroup> { new OPGroup("Sales") } },
				ConnectedDN = new OPExternalLine { Number = "10000", ExternalNumber = "555123", Direction = OPConxDir.In, Mobile = null },
				ExternalParty = "555123",
				Direction = OPConxDir.In,
				Status = OPConStat.Ringing,
				LastChangeTime = new DateTime(2026, 12, 14, 10, 0, 0, DateTimeKind.Utc),
			};
			// Attached data holds a string, a bool, an int and a null value, to check each kind
			// comes back.
			conn.SetAttachedDataParameter("__extParty", "555123");
			conn.SetAttachedDataParameter("__MakeCall", true);
			conn.SetAttachedDataParameter("count", 7);
			conn.SetAttachedDataParameter("none", null);
			OPPhoneSystemEvent ev = new OPPhoneSystemEvent { NotifyType = OPNotificationType.Add, RecID = 3, ConfObject = conn, EntityName = null };

			SerializationWriter wr = SerializationWriter.GetWriter();
			wr.WriteObject(ev);
			wr.WriteObject(new OPPBXCommand(OPPBXCommands.MakeCall, 0, "101", null, "555123", false));
			wr.WriteObject(new OPGlobalParameters());
			// A null is written as a record of its own; the count of 4 read back proves it.
			wr.WriteObject(null);

			List<object> read = new List<object>();
			using (MemoryStream ms = new MemoryStream(wr.ToArray()))
			{
				SerializationReader rd = SerializationReader.GetReader(ms);
				// Objects are read until the stream ends, since the stream holds no count.
				while (ms.Position < ms.Length)
				{
					read.Add(rd.ReadObject());
				}
			}

			Assert.Equal(4, read.Count);
			OPPhoneSystemEvent ev2 = Assert.IsType<OPPhoneSystemEvent>(read[0]);
			Assert.Equal(OPNotificationType.Add, ev2.NotifyType);
			Assert.Equal(3, ev2.RecID);
			Assert.Null(ev2.EntityName);
			OPActiveConnection c2 = Assert.IsType<OPActiveConnection>(ev2.ConfObject);
			Assert.Equal(42, c2.CallID);
			Assert.Null(c2.ParentDN);
			OPExtension ext = Assert.IsType<OPExtension>(c2.SourceDN);
			// FullName comes out as just "Ann" while LastName is null.
			Assert.Equal("Ann", ext.FullName);
			Assert.Null(ext.LastName);
			Assert.Equal(OPUserStatus.Away, ext.UserStatus);
			Assert.Equal("Sales", ext.GetGroupByName("Sales").Name);
			OPExternalLine line = Assert.IsType<OPExternalLine>(c2.ConnectedDN);
			Assert.Equal("555123", line.ExternalNumber);
			Assert.Null(line.Mobile);
			// Groups was never set on the line, so it stays null and does not become an empty
			// list.
			Assert.Null(line.Groups);
			Assert.Equal(OPConStat.Ringing, c2.Status);
			Assert.Equal(conn.LastChangeTime, c2.LastChangeTime);
			// The Kind is checked on its own, since Equal on DateTime compares only the ticks.
			Assert.Equal(DateTimeKind.Utc, c2.LastChangeTime.Kind);
			Assert.Equal("555123", c2.GetAttachedDataParameter("__extParty"));
			Assert.Equal(true, c2.GetAttachedDataParameter("__MakeCall"));
			Assert.Equal(7, c2.GetAttachedDataParameter("count"));
			// A key whose value is null is still kept.
			Assert.True(c2.AttachedData.ContainsKey("none"));
			OPPBXCommand cmd = Assert.IsType<OPPBXCommand>(read[1]);
			Assert.Equal(OPPBXCommands.MakeCall, cmd.Command);
			Assert.Null(cmd.DNDestination);
			Assert.Equal("555123", cmd.Number);
			Assert.IsType<OPGlobalParameters>(read[2]);
			Assert.Null(read[3]);
		}

		[Fact]
		public void OtherValuesAreReadOnlyWhenOfPlainOrProtocolTypes()
		{
			SerializationWriter wr = SerializationWriter.GetWriter();
			wr.WriteObject(new List<string> { "a" });
			wr.WriteObject(new System.Text.StringBuilder("b"));

			using (MemoryStream ms = new MemoryStream(wr.ToArray()))
			{
				SerializationReader rd = SerializationReader.GetReader(ms);
				Assert.Equal(new List<string> { "a" }, rd.ReadObject());
				// The StringBuilder was written without error, but reading it throws, so the
				// reader accepts only certain types.
				Assert.Throws<System.Runtime.Serialization.SerializationException>(() => rd.ReadObject());
			}
		}
	}
}
