/*
 * Builds each path from the index data folder, a backslash, the given name and either the db
 * extension or .dat, then renames, deletes or moves those files.
 */
using System;
using System.IO;

namespace Evbedex
{

	/// <summary>
	/// Renames, deletes and moves index files (and the .dat file beside one) in the index data folder.
	/// </summary>
	public class Index
	{
		/// <summary>
		/// When set, the next Delete also removes info.dat and then clears this flag, so that extra
		/// removal happens only once.
		/// </summary>
		public static bool DeleteInfoDat;

		public static void Rename( string s1, string s2 )
		{
			FileInfo myFile = new FileInfo(Constants.sIndexData + "\\" + s1 + Constants.sDbExt );
			myFile.MoveTo(Constants.sIndexData + "\\" + s2 + Constants.sDbExt );
			return;
		}

		public static void Delete( string s )
		{
			if(DeleteInfoDat == true)
			{
				File.Delete(Constants.sIndexData + "\\info.dat");
				DeleteInfoDat = false;
			}
			File.Delete(Constants.sIndexData + "\\" + s + Constants.sDbExt);
		}

		public static void Move(string s, string newLocation)
		{
			// Each file is moved only if it exists, so a missing .dat file is simply skipped.
			if( File.Exists(Constants.sIndexData + "\\" + s + Constants.sDbExt) == true )
			{
				File.Move(Constants.sIndexData + "\\" + s + Constants.sDbExt, newLocation + "\\" + s + Constants.sDbExt);
			}
			if( File.Exists(Constants.sIndexData + "\\" + s + ".dat") == true )
			{
				File.Move(Constants.sIndexData + "\\" + s + ".dat", newLocation + "\\" + s + ".dat");
			}
		}
	}
}
