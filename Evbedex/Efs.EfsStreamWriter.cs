/*
 * Writes a new file's data through Efs, keeping a cursor relative to Location and copying back the
 * length Efs returns by ref into TrueLength. Open only creates files: it fails for a number that
 * already has a valid descriptor. Otherwise it keeps the descriptor location that CreateFile
 * returns, so every write can update that record. Opening marks the file as being written, so it
 * is not Readable until Close.
 */
using System.IO;

namespace Evbedex
{
	public class EfsStreamWriter
	{
		private Efs efs;
		private EfsFileInfo fInfo;
		private bool streamOpen;
		private long currentPos;
		private long fdLocation;
        /// <summary>
        /// Makes the next byte-array Write rewrite the descriptor. It is set for the first write
        /// and set again after WriteResource.
        /// </summary>
        private bool flushDescriptor;
		private bool wroteResourceFork;

		public EfsStreamWriter(Efs EFS)
		{
			efs = EFS;
			fdLocation = -1;
			streamOpen = false;

            flushDescriptor = true;
			wroteResourceFork = false;
		}

		public bool Truncated
		{
			set
			{
				fInfo.FileDescriptor.Truncated = value;
			}
			get
			{
				return fInfo.FileDescriptor.Truncated;
			}
		}
		public bool WroteResourceFork
		{
			get
			{
				return wroteResourceFork;
			}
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
				// A missing record and an invalid record both lead to creating the file afresh,
				// which fills fdLocation.
				efd = efs.CreateFile(fileInfo.Num, out fdLocation);
			}
		    else if(!efd.Valid)
			{
				efd = efs.CreateFile(fileInfo.Num, out fdLocation);
			}
			else
			{
				return false;
			}

			fInfo = new EfsFileInfo(efs, efd);
			currentPos = 0;

			efs.OpenFile(fInfo.Num, FileAccess.Write);
			streamOpen = true;
			return true;
		}

		public void Close()
		{
			if(fInfo != null)
				efs.CloseFile(fInfo.Num);

			streamOpen = false;
		}

		public void Write(byte[] buff, int bstart, int blength)
		{
			if(!streamOpen)
				throw new IOException("Attempting to write to an EFS stream which is not open.");

			long trueLength = fInfo.TrueLength;

			int written = efs.Write(fInfo.Num,
				fInfo.Location,
				currentPos,
				ref trueLength,
				buff,
				bstart,
				blength,
				fdLocation,
				fInfo.FileDescriptor,
				true,
				flushDescriptor);
			// Later writes skip the descriptor update until WriteResource sets the flag again.
			flushDescriptor = false;

			fInfo.TrueLength = trueLength;
			currentPos += written;
		}

		public void WriteResource(byte[] buff, int bstart, int blength, long pos)
		{
			if(!streamOpen)
				throw new IOException("Attempting to write to an EFS stream which is not open.");

			long trueLength = fInfo.TrueLength;

			int flen;
			byte[] bytes;

			// Reading back the fork length gives the size rounded up to whole blocks. With block
			// size B, a 5-byte fork is written as B bytes: the first 5 come from buff and the rest
			// are random.
			fInfo.FileDescriptor.ResourceForkLength = blength;
			flen = fInfo.FileDescriptor.ResourceForkLength;
			bytes = new byte[flen];
			Efs.RandomNumbers.NextBytes(bytes);

			for(int i = 0 ; i < blength ; i++)
			{
				// Requires buff to hold at least bstart + blength bytes.
				bytes[i] = buff[bstart + i];
			}

			// The fork is written at the caller's pos, not at currentPos, and Efs is always asked
			// to rewrite the descriptor, whose flags now hold the fork length.
			int written = efs.Write(fInfo.Num, 
				fInfo.Location, 
				pos, 
				ref trueLength, 
				bytes, 
				0, 
				flen, 
				fdLocation, 
				fInfo.FileDescriptor,
				true,
				true);
			flushDescriptor = true;

			fInfo.TrueLength = trueLength;
			currentPos += written;

			wroteResourceFork = true;
		}

		public void Write(string s)
		{
			if(!streamOpen)
				throw new IOException("Attempting to write to an EFS stream which is not open.");

			long trueLength = fInfo.TrueLength;

			int written = efs.Write(fInfo.Num,
				fInfo.Location,
				currentPos,
				ref trueLength,
				s,
				fdLocation,
				fInfo.FileDescriptor);
			fInfo.TrueLength = trueLength;
			currentPos += written;
		}

		public void WriteLine(string s)
		{
			if(!streamOpen)
				throw new IOException("Attempting to write to an EFS stream which is not open.");

			long trueLength = fInfo.TrueLength;

			int written = efs.WriteLine(fInfo.Num,
				fInfo.Location,
				currentPos,
				ref trueLength,
				s,
				fdLocation,
				fInfo.FileDescriptor);
			fInfo.TrueLength = trueLength;
			currentPos += written;
		}
	}
}
