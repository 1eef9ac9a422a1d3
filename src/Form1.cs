/*
 * Reads the binary file DATAFILE when Start is clicked, cuts its bytes into 28-byte frames that
 * begin with 165, and writes each frame's four x/y/z samples as text lines. button1_Click reads
 * the file in 504-byte chunks and assembles frames in pkt. parse_pkt gives each device code one of
 * eight slots and then calls filewrite. filewrite checks the frame's 16-bit packet number against
 * the number the slot expects, fills gaps by repeating the slot's last samples, and appends lines
 * to a1.txt, a2.txt, a3e1.txt or all.txt by code. All state lives in fields shared by these
 * methods, and parse_pkt must run before filewrite because filewrite finds the slot by its
 * registered code.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;

namespace iceman_bin_reader
{
	/// <summary>
	/// Frame position, device slots, sequence counters and held samples are all fields, so they
	/// last across reads and across repeated Start clicks on the same form.
	/// </summary>
	public class Form1 : Form
	{

     /// <summary>
     /// Length of xx, yy, zz and resultant.
     /// </summary>
     const int ARYSIZ = 1024;
     /// <summary>
     /// count is the byte count of the latest read. events is the byte value found in more than
     /// half of the latest full 504-byte read, and filewrite resets it to 0 after each packet.
     /// </summary>
     private int count, events; 
     /// <summary>
     /// Per slot, 0 until the slot's first packet seeds its expected number, then 1.
     /// </summary>
     private int[] firstpkt = new int[8];
     /// <summary>
     /// Bytes stored so far in pkt for the frame being built. It is a field, so a frame split
     /// across two reads carries on in the next read.
     /// </summary>
     private int pktctr = 0;
     /// <summary>
     /// Per slot, raised by one each time the slot resyncs after out-of-sequence packets.
     /// </summary>
     private int[] missedpkts = new int[8];
     /// <summary>
     /// Counts of each byte value within one 504-byte read.
     /// </summary>
     private int[] chr_cnts = new int[256];
     /// <summary>
     /// Hold the sample being decoded. tmpx, tmpy and tmpz are the short copies that get stored and
     /// written.
     /// </summary>
     private int x, y, z;
     private short tmpx, tmpy, tmpz;

     /// <summary>
     /// Reads fill only the first 504 bytes. The framing loop also looks one byte past the data
     /// read, which still holds what an earlier read left there.
     /// </summary>
     private byte[] myline = new byte[16000000];
     /// <summary>
     /// Frame layout: byte 0 is 165, byte 1 is the device code, bytes 2-3 are the packet number low
     /// then high, and bytes 4-27 are four 6-byte samples. Index 28 only takes a stray byte after a
     /// full frame.
     /// </summary>
     private byte[] pkt = new byte[64]; //28 + room for all read data
     /// <summary>
     /// Device code held in each slot, in order of first arrival; 0 marks a free slot.
     /// </summary>
     private byte[] id = new byte[8];
     /// <summary>
     /// Per slot, a copy of the last 28-byte frame, filled by parse_pkt.
     /// </summary>
     private byte[,] dev_pkt = new byte[8,32];
     private char[] outbuf = new char[64];
     /// <summary>
     /// Per slot, the number of out-of-sequence packets since the last resync; a packet is decoded
     /// only while this is 0.
     /// </summary>
     private byte[] skipovr = new byte[8];
     private short[] xx = new short[ARYSIZ];
     private short [] yy = new short[ARYSIZ];
     private short [] zz = new short[ARYSIZ];
     /// <summary>
     /// Last four decoded samples per slot. Index 0 comes from frame bytes 22-27 and index 3 from
     /// bytes 4-9. They are repeated to fill gaps and copied into all.txt rows.
     /// </summary>
     private short[,] lastx = new short[8,4];
     private short[,] lasty = new short[8,4];
     private short[,] lastz = new short[8,4];
     /// <summary>
     /// pktnum is the current packet number and lastpktnum the number expected next, wrapping from
     /// 65535 to 0. lastgoodpktnum is the expected number at the moment the sequence first broke,
     /// and gap counts are measured from it.
     /// </summary>
     private ushort[] pktnum = new ushort[8];
     private ushort[] lastpktnum = new ushort[8];
     private ushort[] lastgoodpktnum = new ushort[8];
     private double[] resultant = new double[ARYSIZ];

     Pen penb = new Pen(Color.Black);

     /// <summary>
     /// a1.txt gets code 161, a2.txt code 162, a3e1.txt the six other codes, and all.txt code 161
     /// with the held samples of slots 1 and 2 beside it.
     /// </summary>
     private StreamWriter file1 = null;
     private StreamWriter file2 = null;
     private StreamWriter file3 = null;
     private StreamWriter file4 = null;

     private System.ComponentModel.IContainer components = null;
     private System.Windows.Forms.Button button1;
     private System.Windows.Forms.RadioButton radioButton1;

      public Form1()
      {
			InitializeComponent();
		}

      private void button1_Click(object sender, EventArgs e)
      {
			// The relative path is resolved against the working directory; without the file the
			// click does nothing.
			if (File.Exists("DATAFILE"))
         {
            BinaryReader br = new BinaryReader(File.Open("DATAFILE", FileMode.Open));
            // Each run recreates the four output files, replacing earlier contents.
            file1 = new StreamWriter("a1.txt");
            file2 = new StreamWriter("a2.txt");
            file3 = new StreamWriter("a3e1.txt");
            file4 = new StreamWriter("all.txt");
            // Only firstpkt is reset per run; ids, counters, pktctr and held samples keep their
            // values from a previous run on the same form.
            firstpkt = new int[8];
            try
            {
               int a; 
               // The loop runs until Read returns 0 at end of file.
               for (count = 1; count > 0;)
               {
                  // A read can return fewer than 504 bytes at the end of the file. Such a short
                  // chunk skips the histogram but is still framed.
                  count = br.Read(myline, 0, 504);
                  if (count != 0)
                  {
                     if (count == 504)
                     {
                        // The histogram is built only for full chunks, so events keeps its old
                        // value after a short read.
                        for (a = 0; a < 256; a++)
                        {
                           chr_cnts[a] = 0;
                        }

                        for (a = 0; a < 504; a++)
                        {
                           chr_cnts[myline[a]] = chr_cnts[myline[a]] + 1;
                        }

                        for (a = 0; a < 256; a++)
                        {
                           // Over 255 of 504 bytes is more than half, so at most one value can
                           // qualify; 2 × 256 = 512 exceeds 504. If none does, events stays as it
                           // was.
                           if (chr_cnts[a] > 255)
                           {
                              events = a;
                              break;//break out of a for loop if reached
                           }
                        }
                     }

                     // Every read is scanned for packets, a short last one too.
                     if (count > 0)
                     {
                        for (a = 0; a < count; a++)
                        {
                           // After a full frame a non-165 byte is stored at index 28 and pktctr
                           // reaches 29. The next byte then restarts at index 0 whatever its
                           // value, so sync returns to 165 only at a frame boundary.
                           if (pktctr > 28)
                           {
                              pktctr = 0;
                           }

                           // A 165 right after a full frame starts the next frame at once instead
                           // of going to index 28.
                           if ((myline[a] == 165) && (pktctr == 28))
                           {
                              pktctr = 0;
                           }

                           pkt[pktctr++] = myline[a];

                           // Parses a full frame that starts with 165 when the byte after it is
                           // also 165. The non-short-circuit & always evaluates myline[a + 1].
                           if ((pktctr == 28) & (pkt[0] == 165) & (myline[a + 1] == 165))
                              parse_pkt();

                           // The last byte of a read has no following byte in this chunk, so a
                           // full frame ending there is parsed without that check.
                           if ((pktctr == 28) & (pkt[0] == 165) & (a == count - 1))
                              parse_pkt();
                        }
                     }
                  }
               }
               // Checks the Done radio button once the whole file is read.
               radioButton1.PerformClick();
            }
            finally
            {
               // The reader and writers are closed even when reading throws.
               br.Close();
               file1.Close();
               file2.Close();
               file3.Close();
               file4.Close();
               // Runs again in the finally block, so Done is checked after an exception too.
               // Clicking an already checked radio button leaves it checked.
               radioButton1.PerformClick();
            }
         }
      }

      /// <summary>
      /// Empty, so the PerformClick calls only change what the Done button shows.
      /// </summary>
      private void radioButton1_CheckedChanged(object sender, EventArgs e)
      {

      }

      /// <summary>
      /// Decodes the frame in pkt for its slot and writes lines to the output for its code. The
      /// three branches differ only in output file, plus the extra all.txt rows for code 161. Ends
      /// by clearing events, so only the first packet after each full read carries its value.
      /// </summary>
      private void filewrite()
      {
         int a, b, c;

         if (pkt[1] == 161)
         {
            // parse_pkt registers each of the eight codes before this call, so the search finds a
            // slot.
            for (a = 0; a < 8; a++)
            {
               if (pkt[1] == id[a])
               {
                  break;
               }
            }

            // Little-endian 16-bit number: bytes 0x34, 0x12 give 0x1234 = 4660.
            pktnum[a] = Convert.ToUInt16(pkt[2] + (pkt[3] * 256));

            // The first packet of each device in the run seeds its expected number. The seed is
            // pktnum + 1, so this packet falls into the break path and is not written; the next
            // in-sequence packet resyncs with a gap of 0.
            if (firstpkt[a] == 0)
            {
               if (pktnum[a] < 65535)
                  lastpktnum[a] = Convert.ToUInt16(pktnum[a] + 1);
               else 
                  lastpktnum[a] = 0;
					
               firstpkt[a] = 1;
            }

            // Resync: the slot had skipped packets and this one matches the expected number.
            // Example: expected 101 but 150 arrives, so lastgoodpktnum is set to 101 and skipovr
            // to 1. When 151 then arrives, c = 151 - 101 = 50 and numbers 101 through 150 are
            // covered.
            if ((pktnum[a] == lastpktnum[a]) && (skipovr[a] > 0))
            {
               missedpkts[a]++;

               c = 0;
               // A number below lastgoodpktnum, as after wrapping past 65535, leaves c at 0 and
               // fills nothing.
               if (pktnum[a] > lastgoodpktnum[a])
               {
                  c = pktnum[a] - lastgoodpktnum[a];
               }

               // Gaps of 100 or more are not filled, but the packet still resyncs and is decoded.
               if (c < 100)
               {
                  for (b = 0; b < c; b++)
                  {
                     // Each filled gap repeats the slot's four held samples, labeled with the
                     // current packet number and not the missing ones.
                     if (file1 != null)
                     {
                        file1.WriteLine(String.Format("{0:d6} ", events) + String.Format("{0:d6} ", pktnum[a]) + String.Format("{0:d6} ", lastx[a,0]) + String.Format("{0:d6} ", lasty[a,0]) + String.Format("{0:d6} ", lastz[a,0]));
                        file1.WriteLine(String.Format("{0:d6} ", events) + String.Format("{0:d6} ", pktnum[a]) + String.Format("{0:d6} ", lastx[a,1]) + String.Format("{0:d6} ", lasty[a,1]) + String.Format("{0:d6} ", lastz[a,1]));
                        file1.WriteLine(String.Format("{0:d6} ", events) + String.Format("{0:d6} ", pktnum[a]) + String.Format("{0:d6} ", lastx[a,2]) + String.Format("{0:d6} ", lasty[a,2]) + String.Format("{0:d6} ", lastz[a,2]));
                        file1.WriteLine(String.Format("{0:d6} ", events) + String.Format("{0:d6} ", pktnum[a]) + String.Format("{0:d6} ", lastx[a,3]) + String.Format("{0:d6} ", lasty[a,3]) + String.Format("{0:d6} ", lastz[a,3]));
                     }
                     if (file4 != null)
                     {
                        // all.txt gap rows carry slots 0, 1 and 2 by slot position, not by device
                        // code.
                        file4.WriteLine(String.Format("{0:d6} ", events) + String.Format("{0:d6} ", pktnum[a]) + String.Format("{0:d6} ", lastx[0,0]) + String.Format("{0:d6} ", lasty[0,0]) + String.Format("{0:d6} ", lastz[0,0]) + String.Format("{0:d6} ", lastx[1,0]) + String.Format("{0:d6} ", lasty[1,0]) + String.Format("{0:d6} ", lastz[1,0]) + String.Format("{0:d6} ", lastx[2,0]) + String.Format("{0:d6} ", lasty[2,0]) + String.Format("{0:d6} ", lastz[2,0]));
                        file4.WriteLine(String.Format("{0:d6} ", events) + String.Format("{0:d6} ", pktnum[a]) + String.Format("{0:d6} ", lastx[0,1]) + String.Format("{0:d6} ", lasty[0,1]) + String.Format("{0:d6} ", lastz[0,1]) + String.Format("{0:d6} ", lastx[1,1]) + String.Format("{0:d6} ", lasty[1,1]) + String.Format("{0:d6} ", lastz[1,1]) + String.Format("{0:d6} ", lastx[2,1]) + String.Format("{0:d6} ", lasty[2,1]) + String.Format("{0:d6} ", lastz[2,1]));
                        file4.WriteLine(String.Format("{0:d6} ", events) + String.Format("{0:d6} ", pktnum[a]) + String.Format("{0:d6} ", lastx[0,2]) + String.Format("{0:d6} ", lasty[0,2]) + String.Format("{0:d6} ", lastz[0,2]) + String.Format("{0:d6} ", lastx[1,2]) + String.Format("{0:d6} ", lasty[1,2]) + String.Format("{0:d6} ", lastz[1,2]) + String.Format("{0:d6} ", lastx[2,2]) + String.Format("{0:d6} ", lasty[2,2]) + String.Format("{0:d6} ", lastz[2,2]));
                        file4.WriteLine(String.Format("{0:d6} ", events) + String.Format("{0:d6} ", pktnum[a]) + String.Format("{0:d6} ", lastx[0,3]) + String.Format("{0:d6} ", lasty[0,3]) + String.Format("{0:d6} ", lastz[0,3]) + String.Format("{0:d6} ", lastx[1,3]) + String.Format("{0:d6} ", lasty[1,3]) + String.Format("{0:d6} ", lastz[1,3]) + String.Format("{0:d6} ", lastx[2,3]) + String.Format("{0:d6} ", lasty[2,3]) + String.Format("{0:d6} ", lastz[2,3]));
                     }
                  }
               }
               // Clearing skipovr lets the decode block below run for this packet.
               skipovr[a] = 0;
            }
            else
            {
               // A first mismatch records the expected number as the gap base; later mismatches
               // before a resync keep that base and only raise skipovr. Example: base 101, then
               // 150 and 200 arrive, so 201 gives c = 100, which is not filled.
               if (pktnum[a] != lastpktnum[a])
               {
                  if (skipovr[a] == 0)    //must read two packets that match before updating lastgoodpktnum
                     lastgoodpktnum[a] = lastpktnum[a];	//eg.  last pkt read = 100, current read = 150 so consider it invalid and don't update last good pkt num
                  skipovr[a] += 1;
               }
            }

            // Decodes only in-sequence packets seen with no pending skips.
            if ((pktnum[a] == lastpktnum[a]) & (skipovr[a] == 0))
            {
               skipovr[a] = 0;

               // Each axis is 12 bits, the low byte plus the low nibble of the next byte times
               // 256, subtracted from 2048. Raw 0x800 gives 0 and raw 4095 gives -2047, so values
               // span -2047 to 2048 and fit in a short.
               lastx[a, 0] = tmpx = Convert.ToInt16(x = (2048 - (pkt[22] + ((pkt[23] & 0x0f) * 256))));
               lasty[a, 0] = tmpy = Convert.ToInt16(y = (2048 - (pkt[24] + ((pkt[25] & 0x0f) * 256))));
               lastz[a, 0] = tmpz = Convert.ToInt16(z = (2048 - (pkt[26] + ((pkt[27] & 0x0f) * 256))));

               if (file1 != null)
               {
                  // d6 pads to six digits and a negative value gets a leading minus, as -002047;
                  // each field is followed by a space.
                  file1.WriteLine(String.Format("{0:d6} ", events) + String.Format("{0:d6} ", pktnum[a]) + String.Format("{0:d6} ", tmpx) + String.Format("{0:d6} ", tmpy) + String.Format("{0:d6} ", tmpz));
               }

               if (file4 != null)
               {
                  // The row pairs the fresh sample with whatever slots 1 and 2 last held for the
                  // same index, even if those are older.
                  file4.WriteLine(String.Format("{0:d6} ", events) + String.Format("{0:d6} ", pktnum[a]) + String.Format("{0:d6} ", tmpx) + String.Format("{0:d6} ", tmpy) + String.Format("{0:d6} ", tmpz) + String.Format("{0:d6} ", lastx[1,0]) + String.Format("{0:d6} ", lasty[1,0]) + String.Format("{0:d6} ", lastz[1,0]) + String.Format("{0:d6} ", lastx[2,0]) + String.Format("{0:d6} ", lasty[2,0]) + String.Format("{0:d6} ", lastz[2,0]));
               }

               // Samples are taken from the end of the frame backwards: bytes 22-27, then 16-21,
               // 10-15 and 4-9.
               lastx[a, 1] = tmpx = Convert.ToInt16(x = (2048 - (pkt[16] + ((pkt[17] & 0x0f) * 256))));
               lasty[a, 1] = tmpy = Convert.ToInt16(y = (2048 - (pkt[18] + ((pkt[19] & 0x0f) * 256))));
               lastz[a, 1] = tmpz = Convert.ToInt16(z = (2048 - (pkt[20] + ((pkt[21] & 0x0f) * 256))));

               if (file1 != null)
               {
                  file1.WriteLine(String.Format("{0:d6} ", events) + String.Format("{0:d6} ", pktnum[a])  + String.Format("{0:d6} ", tmpx) + String.Format("{0:d6} ", tmpy) + String.Format("{0:d6} ", tmpz));
               }

               if (file4 != null)
               {
                  file4.WriteLine(String.Format("{0:d6} ", events) + String.Format("{0:d6} ", pktnum[a])  + String.Format("{0:d6} ", tmpx) + String.Format("{0:d6} ", tmpy) + String.Format("{0:d6} ", tmpz) + String.Format("{0:d6} ", lastx[1,1]) + String.Format("{0:d6} ", lasty[1,1]) + String.Format("{0:d6} ", lastz[1,1]) + String.Format("{0:d6} ", lastx[2,1]) + String.Format("{0:d6} ", lasty[2,1]) + String.Format("{0:d6} ", lastz[2,1]));
               }

               lastx[a, 2] = tmpx = Convert.ToInt16(x = (2048 - (pkt[10] + ((pkt[11] & 0x0f) * 256))));
               lasty[a, 2] = tmpy = Convert.ToInt16(y = (2048 - (pkt[12] + ((pkt[13] & 0x0f) * 256))));
               lastz[a, 2] = tmpz = Convert.ToInt16(z = (2048 - (pkt[14] + ((pkt[15] & 0x0f) * 256))));

               if (file1 != null)
               {
                  file1.WriteLine(String.Format("{0:d6} ", events) + String.Format("{0:d6} ", pktnum[a])  + String.Format("{0:d6} ", tmpx) + String.Format("{0:d6} ", tmpy) + String.Format("{0:d6} ", tmpz));
               }

               if (file4 != null)
               {
                  file4.WriteLine(String.Format("{0:d6} ", events) + String.Format("{0:d6} ", pktnum[a])  + String.Format("{0:d6} ", tmpx) + String.Format("{0:d6} ", tmpy) + String.Format("{0:d6} ", tmpz) + String.Format("{0:d6} ", lastx[1,2]) + String.Format("{0:d6} ", lasty[1,2]) + String.Format("{0:d6} ", lastz[1,2]) + String.Format("{0:d6} ", lastx[2,2]) + String.Format("{0:d6} ", lasty[2,2]) + String.Format("{0:d6} ", lastz[2,2]));
               }

               lastx[a, 3] = tmpx = Convert.ToInt16(x = (2048 - (pkt[4] + ((pkt[5] & 0x0f) * 256))));
               lasty[a, 3] = tmpy = Convert.ToInt16(y = (2048 - (pkt[6] + ((pkt[7] & 0x0f) * 256))));
               lastz[a, 3] = tmpz = Convert.ToInt16(z = (2048 - (pkt[8] + ((pkt[9] & 0x0f) * 256))));

               if (file1 != null)
               {
                  file1.WriteLine(String.Format("{0:d6} ", events) + String.Format("{0:d6} ", pktnum[a])  + String.Format("{0:d6} ", tmpx) + String.Format("{0:d6} ", tmpy) + String.Format("{0:d6} ", tmpz));
               }

               if (file4 != null)
               {
                  file4.WriteLine(String.Format("{0:d6} ", events) + String.Format("{0:d6} ", pktnum[a]) + String.Format("{0:d6} ", tmpx) + String.Format("{0:d6} ", tmpy) + String.Format("{0:d6} ", tmpz) + String.Format("{0:d6} ", lastx[1,3]) + String.Format("{0:d6} ", lasty[1,3]) + String.Format("{0:d6} ", lastz[1,3]) + String.Format("{0:d6} ", lastx[2,3]) + String.Format("{0:d6} ", lasty[2,3]) + String.Format("{0:d6} ", lastz[2,3]));
               }

            }

            // Sets the expected next number whether or not this packet was decoded, so the next
            // packet is judged against this one.
            if (pktnum[a] < 65535)
               lastpktnum[a] = Convert.ToUInt16(pktnum[a] + 1);
				else 
               lastpktnum[a] = 0;

         }
			else if (pkt[1] == 162)
			{
				for (a = 0; a < 8; a++)
				{
					if (pkt[1] == id[a])
					{
						break;
					}
				}

				// Same number as pkt[2] + pkt[3] * 256.
				pktnum[a] = Convert.ToUInt16(pkt[2] | (pkt[3] << 8));

            if (firstpkt[a] == 0)
            {
               if (pktnum[a] < 65535)
                  lastpktnum[a] = Convert.ToUInt16(pktnum[a] + 1);
					else 
                  lastpktnum[a] = 0;
					
               firstpkt[a] = 1;
            }

            // Same resync and gap fill as the code 161 branch, written only to a2.txt.
            if ((pktnum[a] == lastpktnum[a]) && (skipovr[a] > 0))
            {
               missedpkts[a]++;

               c = 0;
               if (pktnum[a] > lastgoodpktnum[a])
               {
                  c = pktnum[a] - lastgoodpktnum[a];
               }

               if (c < 100)
               {
                  for (b = 0; b < c; b++)
                  {
                     if (file2 != null)
                     {
                        file2.WriteLine(String.Format("{0:d6} ", events) + String.Format("{0:d6} ", pktnum[a]) + String.Format("{0:d6} ", lastx[a,0]) + String.Format("{0:d6} ", lasty[a,0]) + String.Format("{0:d6} ", lastz[a,0]));
                        file2.WriteLine(String.Format("{0:d6} ", events) + String.Format("{0:d6} ", pktnum[a]) + String.Format("{0:d6} ", lastx[a,1]) + String.Format("{0:d6} ", lasty[a,1]) + String.Format("{0:d6} ", lastz[a,1]));
                        file2.WriteLine(String.Format("{0:d6} ", events) + String.Format("{0:d6} ", pktnum[a]) + String.Format("{0:d6} ", lastx[a,2]) + String.Format("{0:d6} ", lasty[a,2]) + String.Format("{0:d6} ", lastz[a,2]));
                        file2.WriteLine(String.Format("{0:d6} ", events) + String.Format("{0:d6} ", pktnum[a]) + String.Format("{0:d6} ", lastx[a,3]) + String.Format("{0:d6} ", lasty[a,3]) + String.Format("{0:d6} ", lastz[a,3]));
                     }
                  }
               }
               skipovr[a] = 0;
            }
            else
            {
               if (pktnum[a] != lastpktnum[a])
               {
                  if (skipovr[a] == 0)    //must read two packets that match before updating lastgoodpktnum
                     lastgoodpktnum[a] = lastpktnum[a];	//eg.  last pkt read = 100, current read = 150 so consider it invalid and don't update last good pkt num
                  skipovr[a] += 1;
               }
            }

            // Same decode as the code 161 branch, without all.txt rows.
            if ((pktnum[a] == lastpktnum[a]) & (skipovr[a] == 0))
            {
               lastx[a, 0] = tmpx = Convert.ToInt16(x = (2048 - (pkt[22] + ((pkt[23] & 0x0f) * 256))));
               lasty[a, 0] = tmpy = Convert.ToInt16(y = (2048 - (pkt[24] + ((pkt[25] & 0x0f) * 256))));
               lastz[a, 0] = tmpz = Convert.ToInt16(z = (2048 - (pkt[26] + ((pkt[27] & 0x0f) * 256))));

               if (file2 != null)
               {
                  file2.WriteLine(String.Format("{0:d6} ", events) + String.Format("{0:d6} ", pktnum[a]) + String.Format("{0:d6} ", tmpx) + String.Format("{0:d6} ", tmpy) + String.Format("{0:d6} ", tmpz));
               }

               lastx[a, 1] = tmpx = Convert.ToInt16(x = (2048 - (pkt[16] + ((pkt[17] & 0x0f) * 256))));
               lasty[a, 1] = tmpy = Convert.ToInt16(y = (2048 - (pkt[18] + ((pkt[19] & 0x0f) * 256))));
               lastz[a, 1] = tmpz = Convert.ToInt16(z = (2048 - (pkt[20] + ((pkt[21] & 0x0f) * 256))));

               if (file2 != null)
               {
                  file2.WriteLine(String.Format("{0:d6} ", events) + String.Format("{0:d6} ", pktnum[a]) + String.Format("{0:d6} ", tmpx) + String.Format("{0:d6} ", tmpy) + String.Format("{0:d6} ", tmpz));
               }

               lastx[a, 2] = tmpx = Convert.ToInt16(x = (2048 - (pkt[10] + ((pkt[11] & 0x0f) * 256))));
               lasty[a, 2] = tmpy = Convert.ToInt16(y = (2048 - (pkt[12] + ((pkt[13] & 0x0f) * 256))));
               lastz[a, 2] = tmpz = Convert.ToInt16(z = (2048 - (pkt[14] + ((pkt[15] & 0x0f) * 256))));

               if (file2 != null)
               {
                  file2.WriteLine(String.Format("{0:d6} ", events) + String.Format("{0:d6} ", pktnum[a]) + String.Format("{0:d6} ", tmpx) + String.Format("{0:d6} ", tmpy) + String.Format("{0:d6} ", tmpz));
               }

               lastx[a, 3] = tmpx = Convert.ToInt16(x = (2048 - (pkt[4] + ((pkt[5] & 0x0f) * 256))));
               lasty[a, 3] = tmpy = Convert.ToInt16(y = (2048 - (pkt[6] + ((pkt[7] & 0x0f) * 256))));
               lastz[a, 3] = tmpz = Convert.ToInt16(z = (2048 - (pkt[8] + ((pkt[9] & 0x0f) * 256))));

               if (file2 != null)
               {
                  file2.WriteLine(String.Format("{0:d6} ", events) + String.Format("{0:d6} ", pktnum[a]) + String.Format("{0:d6} ", tmpx) + String.Format("{0:d6} ", tmpy) + String.Format("{0:d6} ", tmpz));
               }
            }

            if (pktnum[a] < 65535)
               lastpktnum[a] = Convert.ToUInt16(pktnum[a] + 1);
				else 
               lastpktnum[a] = 0;

			}
			else if ((pkt[1] == 163) || (pkt[1] == 225) || (pkt[1] == 241) || (pkt[1] == 193) || (pkt[1] == 177) || (pkt[1] == 209))
			{
				for (a = 0; a < 8; a++)
				{
					if (pkt[1] == id[a])
					{
						break;
					}
				}

				pktnum[a] = Convert.ToUInt16(pkt[2] | (pkt[3] << 8));

            if (firstpkt[a] == 0)
            {
               if (pktnum[a] < 65535)
                  lastpktnum[a] = Convert.ToUInt16(pktnum[a] + 1);
					else 
                  lastpktnum[a] = 0;
					
               firstpkt[a] = 1;
            }

            // Same resync and gap fill, written to a3e1.txt.
            if ((pktnum[a] == lastpktnum[a]) && (skipovr[a] > 0))
            {
               missedpkts[a]++;

               c = 0;
               if (pktnum[a] > lastgoodpktnum[a])
               {
                  c = pktnum[a] - lastgoodpktnum[a];
               }

               if (c < 100)
               {
                  for (b = 0; b < c; b++)
                  {
                     if (file3 != null)
                     {
                        file3.WriteLine(String.Format("{0:d6} ", events) + String.Format("{0:d6} ", pktnum[a]) + String.Format("{0:d6} ", lastx[a,0]) + String.Format("{0:d6} ", lasty[a,0]) + String.Format("{0:d6} ", lastz[a,0]));
                        file3.WriteLine(String.Format("{0:d6} ", events) + String.Format("{0:d6} ", pktnum[a]) + String.Format("{0:d6} ", lastx[a,1]) + String.Format("{0:d6} ", lasty[a,1]) + String.Format("{0:d6} ", lastz[a,1]));
                        file3.WriteLine(String.Format("{0:d6} ", events) + String.Format("{0:d6} ", pktnum[a]) + String.Format("{0:d6} ", lastx[a,2]) + String.Format("{0:d6} ", lasty[a,2]) + String.Format("{0:d6} ", lastz[a,2]));
                        file3.WriteLine(String.Format("{0:d6} ", events) + String.Format("{0:d6} ", pktnum[a]) + String.Format("{0:d6} ", lastx[a,3]) + String.Format("{0:d6} ", lasty[a,3]) + String.Format("{0:d6} ", lastz[a,3]));
                     }
                  }
               }
               skipovr[a] = 0;
            }
            else
            {
               if (pktnum[a] != lastpktnum[a])
               {
                  if (skipovr[a] == 0)    //must read two packets that match before updating lastgoodpktnum
                     lastgoodpktnum[a] = lastpktnum[a];	//eg.  last pkt read = 100, current read = 150 so consider it invalid and don't update last good pkt num
                  skipovr[a] += 1;
               }
            }

            // Same decode as the other branches, one line per sample to a3e1.txt.
            if ((pktnum[a] == lastpktnum[a]) & (skipovr[a] == 0))
            {
               lastx[a, 0] = tmpx = Convert.ToInt16(x = (2048 - (pkt[22] + ((pkt[23] & 0x0f) * 256))));
               lasty[a, 0] = tmpy = Convert.ToInt16(y = (2048 - (pkt[24] + ((pkt[25] & 0x0f) * 256))));
               lastz[a, 0] = tmpz = Convert.ToInt16(z = (2048 - (pkt[26] + ((pkt[27] & 0x0f) * 256))));

               if (file3 != null)
               {
                  file3.WriteLine(String.Format("{0:d6} ", events) + String.Format("{0:d6} ", pktnum[a]) + String.Format("{0:d6} ", tmpx) + String.Format("{0:d6} ", tmpy) + String.Format("{0:d6} ", tmpz));
               }

               lastx[a, 1] = tmpx = Convert.ToInt16(x = (2048 - (pkt[16] + ((pkt[17] & 0x0f) * 256))));
               lasty[a, 1] = tmpy = Convert.ToInt16(y = (2048 - (pkt[18] + ((pkt[19] & 0x0f) * 256))));
               lastz[a, 1] = tmpz = Convert.ToInt16(z = (2048 - (pkt[20] + ((pkt[21] & 0x0f) * 256))));

               if (file3 != null)
               {
                  file3.WriteLine(String.Format("{0:d6} ", events) + String.Format("{0:d6} ", pktnum[a]) + String.Format("{0:d6} ", tmpx) + String.Format("{0:d6} ", tmpy) + String.Format("{0:d6} ", tmpz));
               }

               lastx[a, 2] = tmpx = Convert.ToInt16(x = (2048 - (pkt[10] + ((pkt[11] & 0x0f) * 256))));
               lasty[a, 2] = tmpy = Convert.ToInt16(y = (2048 - (pkt[12] + ((pkt[13] & 0x0f) * 256))));
               lastz[a, 2] = tmpz = Convert.ToInt16(z = (2048 - (pkt[14] + ((pkt[15] & 0x0f) * 256))));

               if (file3 != null)
               {
                  file3.WriteLine(String.Format("{0:d6} ", events) + String.Format("{0:d6} ", pktnum[a]) + String.Format("{0:d6} ", tmpx) + String.Format("{0:d6} ", tmpy) + String.Format("{0:d6} ", tmpz));
               }

               lastx[a, 3] = tmpx = Convert.ToInt16(x = (2048 - (pkt[4] + ((pkt[5] & 0x0f) * 256))));
               lasty[a, 3] = tmpy = Convert.ToInt16(y = (2048 - (pkt[6] + ((pkt[7] & 0x0f) * 256))));
               lastz[a, 3] = tmpz = Convert.ToInt16(z = (2048 - (pkt[8] + ((pkt[9] & 0x0f) * 256))));

               if (file3 != null)
               {
                  file3.WriteLine(String.Format("{0:d6} ", events) + String.Format("{0:d6} ", pktnum[a]) + String.Format("{0:d6} ", tmpx) + String.Format("{0:d6} ", tmpy) + String.Format("{0:d6} ", tmpz));
               }
            }

            if (pktnum[a] < 65535)
               lastpktnum[a] = Convert.ToUInt16(pktnum[a] + 1);
				else 
               lastpktnum[a] = 0;

			}

         // Runs for every call, including codes no branch handles.
         events = 0;
      }

      /// <summary>
      /// Registers a new code of the eight that filewrite writes in the first empty id slot, keeps
      /// a copy of the frame in dev_pkt, then writes it out. An id of 0 marks a free slot. Other
      /// codes take no slot, so they cannot fill the slots of the eight devices.
      /// </summary>
      private void parse_pkt()
      {
         // b marks that the code already has a slot and c holds the chosen slot.
         int a;
         int b = 0;
			int c = 0;

         for (a = 0; a < 8; a++)
         {
            if (pkt[1] == id[a])
            {
               b = 1;
					c = a;
               break;
            }
         }

         // A known code not yet registered takes the first slot whose id is 0. With all slots
         // full, c stays 0.
         if ((b == 0) && ((pkt[1] == 161) || (pkt[1] == 162) || (pkt[1] == 163) || (pkt[1] == 225) || (pkt[1] == 241) || (pkt[1] == 193) || (pkt[1] == 177) || (pkt[1] == 209)))
         {
            for (a = 0; a < 8; a++)
            {
               if (id[a] == 0)
               {
                  id[a] = pkt[1];
                  c = a;
                  break;
               }
            }
         }

         // An unknown code also leaves c at 0, so its frame is copied into row 0.
         for (a = 0; a < 28; a++)
         {
            dev_pkt[c,a] = pkt[a];
         }

         // Called with pkt still holding the frame, which filewrite reads in place.
         filewrite();
      }

		/// <summary>
		/// Disposes the designer components; the four writers are closed in button1_Click instead.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.button1 = new System.Windows.Forms.Button();
			this.radioButton1 = new System.Windows.Forms.RadioButton();
			this.SuspendLayout();
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(57, 75);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(75, 23);
			this.button1.TabIndex = 0;
			this.button1.Text = "Start";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// radioButton1
			// 
			this.radioButton1.AutoSize = true;
			this.radioButton1.Location = new System.Drawing.Point(193, 75);
			this.radioButton1.Name = "radioButton1";
			this.radioButton1.Size = new System.Drawing.Size(51, 17);
			this.radioButton1.TabIndex = 1;
			this.radioButton1.TabStop = true;
			this.radioButton1.Text = "Done";
			this.radioButton1.UseVisualStyleBackColor = true;
			this.radioButton1.CheckedChanged += new System.EventHandler(this.radioButton1_CheckedChanged);
			// 
			// Form1
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(292, 266);
			this.Controls.Add(this.radioButton1);
			this.Controls.Add(this.button1);
			this.Name = "Form1";
			this.Text = "Jalnolor Iceman Bin Reader";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion


	}
}
