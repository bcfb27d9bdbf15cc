/*
 * Decides whether the program runs as registered, in a 30-day evaluation, as a product mismatch or
 * unregistered, and keeps that status in static fields. Check first reads the stored name and code
 * from the current user's registry key and validates the code's format, checksum and binding to
 * the name through cursoryNameCodeTest and getNoteNumber. If that fails, it falls back to the
 * trial start stored under CLSID: a SHA-1 hash of a day, shaped like a braced class id, which
 * LinesLeft finds by hashing each of the last 31 days. QuickCheck and QuickerCheck reuse the
 * status Check set, so Check must run first; they demote an expired or clock-shifted trial to None
 * and set Constants.DEFAULT_DEPTH to 8.
 */
using System;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using System.Text.RegularExpressions;

namespace Evbedex
{
	public class Notes
	{
		static string noteName=null;
		/// <summary>
		/// Set only by getNoteNumber; 0 means no valid registration, which GetSerialString and
		/// GetName test.
		/// </summary>
		static int noteNumber=0;
		static string key=null;
		static BigInteger        noteCode;
		static int notesRemaining;
		static UserNote userStat=UserNote.None;
		/// <summary>
		/// The last day LinesLeft tried; after a match it is the trial start day, which
		/// QuickerCheck compares with today.
		/// </summary>
		static DateTime earlier;
		static string regCode=null;
		/// <summary>
		/// Holds the 8 flag bits taken from the code, inverted by cursoryNameCodeTest once the name
		/// matches.
		/// </summary>
		static int flags=0;
		static NameCodeTest codetest;
		/// <summary>
		/// Cleared when a code passes or a trial date matches, set again by Check when neither
		/// holds; read only through isBigEndian.
		/// </summary>
		static bool bigEndian=true;


		public enum UserNote {
		  None,
		  Registered,
		  Eval,
		  Pending,
		  Product
		}


		public Notes() {
		}

		/// <summary>
		/// Returns true only for a stored name and code that pass cursoryNameCodeTest; the reason
		/// for a false result is left in codetest.
		/// </summary>
		public static bool GetNoteInfo() {
      
			string name, code;
			lock (Registry.CurrentUser) {
				RegistryKey  fhkey= Registry.CurrentUser.OpenSubKey("Software\\Midador\\MidadorSearch");
      
				try {
					name = (string)fhkey.GetValue("RegName");
					code = (string)fhkey.GetValue("RegCode");
					}
				catch {
					name = null;
					code = null;
					}

				fhkey.Close();
				}
			// Kept even when validation fails, so RegCode shows whatever was stored.
			regCode=code;
			
			if (name == null) {
				codetest = NameCodeTest.MissingName;
				return false;
				}

			if (code == null) {
				codetest = NameCodeTest.MissingCode;
				return false;
				}

			codetest = cursoryNameCodeTest (name, code);
			if (codetest != NameCodeTest.Good)
				return false;

			return true;
			} // GetNoteInfo <-----
  
		public static string RegCode {
			get { return regCode; }
			}

		public static int Flags {
			get { return flags; }
			}

		public static NameCodeTest CodeTest {
			get { return codetest; }
			}
		
		/// <summary>
		/// Stores without validating; the status stays Pending until a later Check validates the
		/// pair.
		/// </summary>
		public static void writeRegistryInfo (string name, string code) {
			lock (Registry.CurrentUser) {
				RegistryKey fhkey = Registry.CurrentUser.OpenSubKey("Software\\Midador\\MidadorSearch",true);
				fhkey.SetValue ("RegName", name);
				fhkey.SetValue ("RegCode", code);
				userStat = Notes.UserNote.Pending;
				fhkey.Close();
				}
			} // writeRegistryInfo <-----
    
		/// <summary>
		/// Accepts S when S to the power 1024 mod n, shifted right 96 bits, matches a SHA-1 hash of
		/// the filtered name plus the flags in uppercase hex, shifted right 112 bits. For flags 255
		/// and name "Jo Smith", the hashed text is "JOSMITHFF". On success, the absolute value of
		/// X.IntValue() before the shift becomes the serial number.
		/// </summary>
		public static bool getNoteNumber(string nameunfiltered, BigInteger S, int flags) {
			string name;

			name = filterName (nameunfiltered);

			key = "968b80866737a48f5d6798ae96f16f93f19f";

			BigInteger e1;
			e1 = new BigInteger (1024);

			BigInteger n;
			n = new BigInteger (key, 16);

			BigInteger X;
			X = S.modPow (e1, n);

			string tmpstr=X.ToHexString();

			int a = Math.Abs(X.IntValue());

			X >>= 96;

			tmpstr = X.ToHexString();

			SHA1 sha1 = new SHA1CryptoServiceProvider();

			string flagstring, tosha;
			flagstring = flags.ToString("X");
			tosha = name+flagstring;

			byte[] y = Encoding.ASCII.GetBytes(tosha);
			byte[] x = new byte[y.Length + 4];

			// The copy lands at offset 4, so the hashed bytes start with four zero bytes.
			y.CopyTo (x, 4);

			byte[] sha = sha1.ComputeHash(x);

			// Clears the highest bit of the first hash byte before it is read as a number.
			sha[0] &= (0x80-1);

			BigInteger c = new BigInteger (sha);

			tmpstr = c.ToHexString();

			c >>= 112;

			tmpstr = c.ToHexString();

			BigInteger k = c - X;
			int b = k.IntValue();

			// Only a zero value of k.IntValue() counts as a match; otherwise the serial is reset
			// to 0.
			if (b == 0) {
			  noteNumber = a;
			  noteCode = S;
			  noteName = nameunfiltered;
			  return true;
			  }
			else {
			  noteNumber = 0;
			  return false;
			  }
			} // getNoteNumber <-----

		public static bool isBigEndian {
		  get { return bigEndian; }
		  }
    
		public static string GetSerialString {
		  get {
		   if (noteNumber == 0) return "None";
		   else return noteNumber.ToString();
		   }
		  }

		public static string GetName {
		  get {
			if (noteNumber == 0) return "Not Registered";
			else return noteName;
			}
		  }

		/// <summary>
		/// The order matters: "1%" becomes "l1", while the reverse order would turn both characters
		/// into "l".
		/// </summary>
		static string filterCode1 (string unfiltered) {
		  string tstr = Regex.Replace(unfiltered, "1", "l"); // Some people think 1 looks like l
		  tstr = Regex.Replace (tstr, "%", "1"); // Some people thin % looks like 1
		  return tstr;
		  }
	    
		static string filterCode2 (string unfiltered) {
		  string retstr;
		  retstr = string.Join("",unfiltered.Split(new char[] {' ','-'})); // Chop dashes and spaces
		  return retstr;
		  }

		/// <summary>
		/// For example, "O'Brien, Ann" becomes "OBRIENANN".
		/// </summary>
		static string filterName (string unfiltered) {
		  string retstr = Regex.Replace (unfiltered, @"\W", ""); // Remove any nonword character(punctuation)
		  retstr =  retstr.ToUpper(); // At least under Windows, toupper() maps to Unicode chars
		  return retstr;
		  }


		public static NameCodeTest cursoryNameCodeTest(string name, string code) {

			if (name=="") return NameCodeTest.MissingName;

			if (code=="") return NameCodeTest.MissingCode;

			string tcode1 = filterCode1(code);

			if (!Regex.IsMatch (tcode1, @"\w\w\w\w\w-\w\w\w\w\w-\w\w\w\w\w-\w\w\w\w\w-\w\w\w\w\w-\w\w\w\w\w"))
			  return NameCodeTest.CodeBadFormat;

			tcode1 = filterCode2 (tcode1);

			// After the dashes and spaces are removed, the remaining characters are read as one
			// base-36 number.
			BigInteger number=new BigInteger (tcode1, 36);

			int checksum;
			// The lowest 3 bits are a checksum, and the next 8 bits are the flags.
			checksum = number.IntValue() & ((1<<3)-1);

			flags = (number.IntValue()>>3) & ((1<<8)-1);

			number >>= 3;

			int parity=bitCountBig(number);

			// The set bits above the checksum, flag bits included, are counted; with 13 set bits,
			// 13 % 8 = 5, so the checksum must be 5.
			int checksum2 = parity % 8;

			if (checksum2 != checksum) return NameCodeTest.CodeCheckSum;

			// Drops the flag bits, leaving the value that getNoteNumber checks against the name.
			number >>= 8;

			// No need to do checksum test
			// Beginning of code can be verified numerically

			if (!getNoteNumber(name, number, flags))
			  return NameCodeTest.CodeNameMismatch;

			// Inverts the flags within 8 bits: raw 255 gives 0 (none of Loafers, Sandals, Clogs),
			// 254 gives 1 (only Loafers), 253 gives 2 (only Clogs). Other values skip the product
			// test.
			flags=(1<<8)-1-flags;
			if (flags==0) {
			  if (Constants.Loafers || Constants.Sandals || Constants.Clogs)
				return NameCodeTest.CodeProductMismatch;
			}
			if (flags==1) { // Loafers
			  if (!Constants.Loafers || Constants.Sandals || Constants.Clogs)
				return NameCodeTest.CodeProductMismatch;
			}
			if (flags==2) { // Clogs
			  if (Constants.Loafers || Constants.Sandals || !Constants.Clogs)
				return NameCodeTest.CodeProductMismatch;
			}
			bigEndian=false;
			return NameCodeTest.Good;
			} // cursoryNameCodeTest <-----

		/// <summary>
		/// Counts set bits 64 at a time on a copy, so the caller's number is left unchanged.
		/// </summary>
		private static int bitCountBig(BigInteger num) {
		  int ctr=0;
		  BigInteger tmp = new BigInteger (num);
		  while (tmp != 0) {
			ctr += bitCount (tmp.LongValue());
			tmp >>= 64;
			}
		  return ctr;
			}

	  private static int bitCount (long num) {
		int ctr=0;
		byte tmpb;
		for (int i=0; i<8; i++) {
		  tmpb = (byte)(num & ((1<<8)-1));
		  // Each byte splits into four 2-bit pairs, and "0112" maps a pair to its bit count as a
		  // digit character; subtracting 4*'0' turns the four characters into their sum. For 0xB4,
		  // the pairs 10 11 01 00 give 1+2+1+0 = 4.
		  ctr += "0112"[tmpb>>6] 
			+ "0112"[(tmpb>>4) &3]
			+ "0112"[(tmpb>>2) &3]
			+ "0112"[(tmpb>>0) &3]
			- (4*'0');
			num >>= 8;
		  }
		return ctr;
		}

		/// <summary>
		/// hexnum must hold at least 35 characters, or Substring throws.
		/// </summary>
		private static string makeLikeAClass (string hexnum) {
			string classid;
			classid = "{" + hexnum.Substring (0, 8) + "-"
				+ hexnum.Substring (7, 4) + "-"
				+ hexnum.Substring (11, 4) + "-"
				+ hexnum.Substring (15, 4) + "-"
				+ hexnum.Substring (19, 4) + "-"
				+ hexnum.Substring (23, 12) + "}";
			return classid; 
			} // makeLikeAClass <-----

		/// <summary>
		/// Uses the same four-zero-byte prefix as getNoteNumber, but without clearing the top bit.
		/// </summary>
		private static string stringToHash (string inputString) {

		  SHA1 sha1 = new SHA1CryptoServiceProvider();

		  byte[] y = Encoding.ASCII.GetBytes(inputString);
		  byte[] x = new byte[y.Length + 4];

		  y.CopyTo (x, 4);

		  byte[] sha = sha1.ComputeHash(x);

		  BigInteger c = new BigInteger (sha);

		  string tmpstr = c.ToHexString();

		  return tmpstr;
		  } // stringToHash <-----

		/// <summary>
		/// Checks today back through 30 days ago; a match on day i returns 30-i. A start 5 days ago
		/// gives 25, and no match gives -1.
		/// </summary>
		public static int LinesLeft() {
			string classstr = getRegDateString();

			DateTime today=new DateTime();
			today = DateTime.Today;

			string classid;
			for(int i=0;i<=30;i++) {
				earlier = today.AddDays(-i);
				classid = dateToClass (earlier);
				if (classid == classstr) {
					bigEndian=false;
					return 30-i;
					}	
				}	
			return -1;
			} // LinesLeft <-----
		 
		private static string dateToClass (DateTime date) {
			// The long date text depends on the current culture, so the stored hash only matches
			// under the same culture.
			string filterstring = date.Date.ToLongDateString();
			string hashstr=stringToHash(filterstring);
			string classstr=makeLikeAClass(hashstr);
			return classstr;
			} // dateToClass <-----

		/// <summary>
		/// Stamps today as the trial start and writes the fixed ResourceID value beside it.
		/// </summary>
		public static string WriteRegFirstTime() { 
			DateTime earlier=new DateTime();
			earlier = DateTime.Today;

			string writeit = dateToClass (earlier);

			lock (Registry.CurrentUser) {
				RegistryKey  fhkey= Registry.CurrentUser.OpenSubKey("Software\\Midador\\MidadorSearch",true);
				fhkey.SetValue ("CLSID", writeit);
				fhkey.SetValue ("ResourceID", "{8B2A90BC-391F-39A3-DD75-BAC4-022AEF5200A1}");
				fhkey.Close();
				}
			return writeit;
			} // WriteRegFirstTime <-----

		/// <summary>
		/// Returns the stored CLSID, or an empty string when it is absent. The trial start is
		/// restamped to today when CLSID equals a fixed value and FHMain.IndexExists() is false, or
		/// when ResourceID equals a fixed value.
		/// </summary>
		private static string getRegDateString() {
			lock (Registry.CurrentUser) {
				RegistryKey        fhkey= Registry.CurrentUser.OpenSubKey("Software\\Midador\\MidadorSearch");

				string written = (string)fhkey.GetValue("CLSID", "");
				string lrstr = (string)fhkey.GetValue("ResourceID", "");

				fhkey.Close();
			
				if (written.Equals("{3A8F6D62-2878-0043-0F39-8341-824D57F61DF2}") && !FHMain.IndexExists()) {
					written = WriteRegFirstTime();
					}
				else if (lrstr.Equals("{8B2A90BC-391F-39A3-DD75-BAC4-022AFF5200A1}")) {
					written = WriteRegFirstTime();
					}

				return written;
				}
			}


		
		/// <summary>
		/// Registration is tried first, and the trial only when it fails; days stays -1 for
		/// registered users.
		/// </summary>
		public static UserNote Check (out int days) {
		  days = -1;
		  bool ok=GetNoteInfo();

		  if (ok) {
			Constants.DEFAULT_DEPTH = 12; // for registered users
			userStat = UserNote.Registered;
			return UserNote.Registered;
			}

		  getRegDateString(); // don't need return

		  notesRemaining = LinesLeft();

		  days = notesRemaining;

		  if (notesRemaining >= 0) {
			Constants.DEFAULT_DEPTH =  12; // user within 30 days
			userStat = UserNote.Eval;
			return UserNote.Eval;
			}

		  bigEndian=true;
		  // Product is returned only when the code failed on a product mismatch and no trial day
		  // matched.
		  if (CodeTest == NameCodeTest.CodeProductMismatch) {
			userStat = UserNote.Product;
			return UserNote.Product;
			}

		  userStat = UserNote.None;
		  return UserNote.None;
		  } // Check <-----

		public static UserNote Check() {
		  int days;
		  return Check (out days);
		  } // Check <-----

		/// <summary>
		/// Recomputes the trial days left, but only an Eval status can drop to None here.
		/// </summary>
		public static UserNote QuickCheck(out string name, out string serial, out string notes) {
		  // This shouldn't catch registered users transitioning to trial status, because this is
		  // checked only when updating the index

		  notesRemaining = LinesLeft();
      
		  if (userStat == UserNote.Eval && notesRemaining < 0) { // Trial ran out
			notes = "0";
			userStat = UserNote.None;
			Constants.DEFAULT_DEPTH = 8; // no block
			}
		  else notes = notesRemaining.ToString();
      
		  name = noteName;
		  // Returns "0" when no registration was accepted.
		  serial = noteNumber.ToString();

		  return userStat;
		  }

		public static UserNote QuickCheck() {
		  return userStat;
		  }

		/// <summary>
		/// Uses no registry access, only the day LinesLeft last matched; a start day after today or
		/// more than 30 days back ends the trial.
		/// </summary>
		public static UserNote QuickerCheck() {
		  if (userStat == UserNote.Eval) { // if still trial time, day could have been rolled back
			TimeSpan diff = DateTime.Today - earlier;
			if (earlier > DateTime.Today || diff.Days > 30) {
			  userStat = UserNote.None; // someone fooled with the computer clock
			  Constants.DEFAULT_DEPTH = 8; // no block
			  }
			}
		  return userStat;
		  }

		
		/// <summary>
		/// Each value names the first failing step of GetNoteInfo or cursoryNameCodeTest.
		/// </summary>
		public enum NameCodeTest {
		Good,
		MissingName,
		MissingCode,
		CodeCheckSum,
		CodeBadFormat,
		CodeNameMismatch,
		CodeProductMismatch
		}
		} // Notes <-----
	} // Evbedex <-----
