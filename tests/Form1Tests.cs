using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace iceman_bin_reader
{
	// One class, so that the tests, which each change the working directory, run one at a time.
	public class Form1Tests
	{
		/// <summary>
		/// A 28-byte frame: 165, the device code, the packet number little-endian, then twelve
		/// 12-bit readings in byte order (slot 3 first) whose raw values are b, b + step, b + 2 * step ...
		/// </summary>
		static byte[] Frame(int code, int pktnum, int b, int step = 1)
		{
			byte[] f = new byte[28];
			f[0] = 165;
			f[1] = (byte)code;
			f[2] = (byte)pktnum;
			f[3] = (byte)(pktnum >> 8);
			for (int i = 0; i < 12; i++)
			{
				f[4 + 2 * i] = (byte)(b + i * step);
				f[5 + 2 * i] = (byte)((b + i * step) >> 8);
			}
			return f;
		}

		/// <summary>
		/// Shows the window in a fresh working directory holding a DATAFILE of the given parts
		/// (none when no parts are given) and clicks Start.
		/// </summary>
		static Form1 ClickStart(params byte[][] parts)
		{
			string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(dir);
			Directory.SetCurrentDirectory(dir);
			if (parts.Length > 0)
				File.WriteAllBytes("DATAFILE", parts.SelectMany(p => p).ToArray());
			Form1 form = new Form1();
			form.Show();
			((Button)form.Controls["button1"]).PerformClick();
			return form;
		}

		static bool Done(Form1 form)
		{
			return ((RadioButton)form.Controls["radioButton1"]).Checked;
		}

		static string[] PktnumColumn(string[] rows)
		{
			return rows.Select(r => r.Substring(7, 6)).ToArray();
		}

		[Fact]
		public void StartWritesEveryDeviceToItsFileAndChecksDone()
		{
			// Slot 0 bytes: 0x00 with 0xF8 (high nibble dropped) is 0, 0xFF 0x0F is -2047, 0x00 0x00 is 2048.
			byte[] last = Frame(161, 11, 2030);
			last[22] = 0x00; last[23] = 0xF8; last[24] = 0xFF; last[25] = 0x0F; last[26] = 0x00; last[27] = 0x00;

			// Each device's first packet only seeds its sequence.
			Form1 form = ClickStart(Frame(161, 10, 2000), Frame(162, 0, 0), Frame(163, 0, 0), Frame(225, 0, 0),
				Frame(162, 1, 1000), Frame(163, 1, 3000), Frame(225, 1, 2048), last);

			Assert.Equal(new[] {
				"000000 000011 000000 -002047 002048 ",
				"000000 000011 000012 000011 000010 ",
				"000000 000011 000015 000014 000013 ",
				"000000 000011 000018 000017 000016 " }, File.ReadAllLines("a1.txt"));
			Assert.Equal(new[] {
				"000000 000001 001039 001038 001037 ",
				"000000 000001 001042 001041 001040 ",
				"000000 000001 001045 001044 001043 ",
				"000000 000001 001048 001047 001046 " }, File.ReadAllLines("a2.txt"));
			Assert.Equal(new[] {
				"000000 000001 -000961 -000962 -000963 ",
				"000000 000001 -000958 -000959 -000960 ",
				"000000 000001 -000955 -000956 -000957 ",
				"000000 000001 -000952 -000953 -000954 ",
				"000000 000001 -000009 -000010 -000011 ",
				"000000 000001 -000006 -000007 -000008 ",
				"000000 000001 -000003 -000004 -000005 ",
				"000000 000001 000000 -000001 -000002 " }, File.ReadAllLines("a3e1.txt"));
			Assert.Equal(new[] {
				"000000 000011 000000 -002047 002048 001039 001038 001037 -000961 -000962 -000963 ",
				"000000 000011 000012 000011 000010 001042 001041 001040 -000958 -000959 -000960 ",
				"000000 000011 000015 000014 000013 001045 001044 001043 -000955 -000956 -000957 ",
				"000000 000011 000018 000017 000016 001048 001047 001046 -000952 -000953 -000954 " }, File.ReadAllLines("all.txt"));
			Assert.True(Done(form));
		}

		[Fact]
		public void StartWithoutDatafileWritesNothing()
		{
			Form1 form = ClickStart();

			Assert.Empty(Directory.GetFiles("."));
			Assert.False(Done(form));
		}

		[Fact]
		public void SequenceRules()
		{
			ClickStart(
				Frame(161, 65533, 1000),  // the run's first packet: not written
				Frame(161, 65534, 1100),  // resync with a gap of 0
				Frame(161, 65535, 1200),
				Frame(161, 0, 1300),      // wraps from 65535 to 0 in sequence
				Frame(161, 3, 1400),      // break: 1 was expected, not written
				Frame(161, 4, 1500),      // resync: 4 - 1 = 3 fill groups, then decoded
				Frame(162, 50, 2000),     // each device seeds its own slot: not written
				Frame(162, 51, 2100),     // resync with a gap of 0
				Frame(162, 151, 2200),    // break: 52 was expected, not written
				Frame(162, 152, 2300));   // gap of 152 - 52 = 100: no fill, but decoded

			string[] a1 = File.ReadAllLines("a1.txt");
			Assert.Equal(Enumerable.Repeat("065534", 4).Concat(Enumerable.Repeat("065535", 4))
				.Concat(Enumerable.Repeat("000000", 4)).Concat(Enumerable.Repeat("000004", 16)), PktnumColumn(a1));
			for (int j = 0; j < 12; j++)
				Assert.Equal(a1[8 + j % 4].Substring(14), a1[12 + j].Substring(14));
			Assert.Equal("000000 000004 000539 000538 000537 ", a1[24]);
			Assert.Equal(28, File.ReadAllLines("all.txt").Length);
			Assert.Equal(Enumerable.Repeat("000051", 4).Concat(Enumerable.Repeat("000152", 4)), PktnumColumn(File.ReadAllLines("a2.txt")));
		}

		[Fact]
		public void FramingRules()
		{
			byte[][] parts = new byte[21][];
			parts[0] = Frame(161, 0, 1000);
			parts[1] = Frame(162, 0, 1000).Concat(new byte[] { 0 }).ToArray();  // not followed by 165: dropped
			for (int i = 2; i < 17; i++)
				parts[i] = Frame(i, 0, 1000);  // codes outside the lists, which take no device slot
			parts[17] = Frame(161, 1, 1100);  // bytes 477..504: split across the first two chunks
			parts[18] = Frame(161, 2, 1200);
			parts[19] = Frame(163, 0, 1000);  // a new device after more than eight codes
			parts[20] = Frame(163, 1, 1000);

			ClickStart(parts);

			string[] a1 = File.ReadAllLines("a1.txt");
			Assert.Equal(new[] { "000001", "000001", "000001", "000001", "000002", "000002", "000002", "000002" }, PktnumColumn(a1));
			Assert.Equal("000000 000001 000939 000938 000937 ", a1[0]);
			Assert.Empty(File.ReadAllLines("a2.txt"));
			Assert.Equal(4, File.ReadAllLines("a3e1.txt").Length);
		}

		[Fact]
		public void EventsColumnCarriesTheDominantByteOfAFullChunkOnce()
		{
			byte[] filler = Frame(170, 0x707, 0x707, 0);  // 26 of its 28 bytes are 7
			ClickStart(new[] { Frame(161, 0, 1000) }.Concat(Enumerable.Repeat(filler, 17))
				.Concat(new[] { Frame(161, 1, 1000), Frame(161, 2, 1000) }).Concat(Enumerable.Repeat(filler, 16)).ToArray());

			Assert.Equal(new[] { "000007", "000007", "000007", "000007", "000000", "000000", "000000", "000000" },
				File.ReadAllLines("a1.txt").Select(r => r.Substring(0, 6)));
		}
	}
}
