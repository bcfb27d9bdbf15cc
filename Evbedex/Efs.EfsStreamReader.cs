/*
 * Reads an existing file by adding currentPos to Location to get absolute offsets, and stops each
 * read at Location plus TrueLength. Open marks the file open in Efs and must succeed before
 * ReadLine is used. Close releases the file.
 */
using System.IO;

namespace Evbedex
{
	public class EfsStreamReader
	{
		private Efs efs;
		private EfsFileInfo fInfo;
		private bool streamOpen;
		private long currentPos;

		public EfsStreamReader(Efs EFS)
		{
			efs = EFS;
			streamOpen = false;
		}

		public bool Open(int fileNum)
		{
			return Open(new EfsFileInfo(efs, fileNum));
		}
		public bool Open(EfsFileInfo fileInfo)
		{
			EfsFileDescriptor efd = fileInfo.FileDescriptor;

			if(efd == null)
			{	
				return false;
			}

			fInfo = new EfsFileInfo(efs, efd);
			if(!efd.Exists)
			{
				return false;
			}
			
			// currentPos counts from the start of the stored data, so reading begins just past the
			// resource fork.
			currentPos = fInfo.FileDescriptor.ResourceForkLength;

			efs.OpenFile(fInfo.Num, FileAccess.Read);
			streamOpen = true;
			return true;
		}

		public void Close()
		{
			if(fInfo != null)
				efs.CloseFile(fInfo.Num);

			streamOpen = false;
		}

		public string ReadLine()
		{
			string s = "";

			if(!streamOpen)
				throw new IOException("Attempting to read from a stream which is not open.");

			currentPos += efs.ReadLine(out s, fInfo.Location + currentPos, fInfo.Location + fInfo.TrueLength);
			return s;
		}

		public int Read(byte[] buff, int offset, int count)
		{
			int read = efs.Read(buff, offset, count, currentPos + fInfo.Location, fInfo.Location + fInfo.TrueLength);
			currentPos += read;
			return read;
		}

		public int ReadResource(byte[] buff)
		{
			long pos = currentPos;
			int read = efs.Read(buff, 0, fInfo.FileDescriptor.ResourceForkLength, fInfo.Location, fInfo.Location + fInfo.FileDescriptor.ResourceForkLength);
			// The fork is read from the file's start, and the data cursor is left where it was.
			currentPos = pos;
			return read;
		}

		public long Position
		{
			get
			{
				return currentPos - fInfo.FileDescriptor.ResourceForkLength;
			}
			set
			{
				// Positions are relative to the data after the fork. With a fork of F bytes, 10
				// sets currentPos to F + 10, while a negative value or one past Length rewinds it
				// to F.
				if(value <= fInfo.Length && value >= 0)
					currentPos = value + fInfo.FileDescriptor.ResourceForkLength;
				else
					currentPos = fInfo.FileDescriptor.ResourceForkLength;
			}
		}

		public long Length
		{
			get
			{
				return fInfo.Length;
			}
		}
	}
}
