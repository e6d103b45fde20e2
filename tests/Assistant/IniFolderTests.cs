/*
 * Checks the INI store against a real temporary file. The writes go through throwaway IniFolder
 * instances and the reads through fresh ones, so every value checked must have reached the disk.
 * Each test instance gets its own file, which Dispose removes.
 */
using System;
using System.IO;
using sollavex.data;
using Xunit;

namespace sollavex.tests.Assistant
{
	public class IniFolderTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so every test gets its own file name.
		/// </summary>
		readonly string m_path = Path.Combine(Path.GetTempPath(), "ini-" + Guid.NewGuid().ToString("N") + ".ini");

		public void Dispose()
		{
			File.Delete(m_path);
		}

		[Fact]
		public void WrittenValueIsReadBackFromTheFile()
		{
			// No save call is made, so the read-back below only passes if the assignment writes
			// the file itself.
			new IniFolder(m_path)["Dialing"]["Mode"].Value = "URL";
			new IniFolder(m_path)["Advanced"]["DefOrbit"].Int32 = 7;
			IniFolder ini = new IniFolder(m_path);
			// The lowercase names show that section and key lookups ignore case.
			Assert.Equal("URL", ini["dialing"]["mode"].Value);
			Assert.Equal(7, ini["Advanced"]["DefOrbit"].Int32);
			// The file is written with CRLF line ends and the section header right before its
			// keys.
			Assert.Contains("[Dialing]\r\nMode=URL\r\n", File.ReadAllText(m_path));
		}

		[Fact]
		public void MissingKeyReadsEmptyAndZero()
		{
			File.WriteAllText(m_path, "[View]\r\nAlwaysOnTop=1\r\n");
			IniFolder ini = new IniFolder(m_path);
			// A missing key reads as an empty string and as 0, and so does any key of a missing
			// section.
			Assert.Equal(string.Empty, ini["View"]["ExtSort"].Value);
			Assert.Equal(0, ini["View"]["ExtSort"].Int32);
			Assert.Equal(0, ini["Nowhere"]["AlwaysOnTop"].Int32);
			// Get supplies a default of 1 for the absent key, while Find returns null where the
			// indexer would not.
			Assert.Equal(1, ini["View"].Get("HideOnStartup", 1).Int32);
			Assert.Null(ini.Find("Nowhere"));
		}

		[Fact]
		public void SectionDeletedDuringEnumeration()
		{
			File.WriteAllText(m_path, "[CfgProfile_P001]\r\nName=A\r\n[General]\r\nProfile=CfgProfile_P002\r\n[CfgProfile_P002]\r\nName=B\r\n");
			IniFolder ini = new IniFolder(m_path);
			// Sections are deleted while the same folder is being enumerated, so the enumeration
			// has to survive removals and still reach the second matching section.
			foreach (IniSection sec in ini)
				if (sec.Section.StartsWith("CfgProfile_"))
					sec.Delete();
			Assert.Null(new IniFolder(m_path).Find("CfgProfile_P001"));
			Assert.Null(new IniFolder(m_path).Find("CfgProfile_P002"));
			// The General key whose value names a deleted profile is left untouched.
			Assert.Equal("CfgProfile_P002", new IniFolder(m_path)["General"]["Profile"].Value);
		}
	}
}
