/*
 * Copies a file's descriptor fields for the stream classes. It can be built from a given
 * descriptor, from a lookup by file number, or as a new entry with the next free number, no
 * descriptor and location -1. Length excludes the resource fork stored at the start of the data,
 * while TrueLength includes it.
 */
namespace Evbedex
{
	public class EfsFileInfo
	{
		private Efs m_Efs;
		private int m_Num;
		private long m_Length;
		private bool m_Exists;
		private bool m_Truncated;
		private long m_Location;
		private EfsFileDescriptor m_Efd;

		public EfsFileInfo(Efs efs, EfsFileDescriptor efd)
		{
			m_Efs = efs;
			m_Num = efd.Number;
			m_Length = efd.Length;
			m_Location = efd.Position;
			m_Exists = efd.Exists;
			m_Truncated = efd.Truncated;
			m_Efd = efd;

		}

		public EfsFileInfo(Efs efs, int FileNum)
		{
			m_Efs = efs;
			long lastPointer;

			m_Efd = Efs.Lookup(FileNum, out lastPointer);
			if(m_Efd != null)
			{
                // A record that is found but not Valid keeps the requested number instead of the
                // stored one.
                if(!m_Efd.Valid)
	                m_Num = FileNum;
                else
				    m_Num = m_Efd.Number;

				m_Length = m_Efd.Length;
				m_Location = m_Efd.Position;
				m_Exists = m_Efd.Exists;
				m_Truncated = m_Efd.Truncated;
			}
			else
			{
				m_Num = FileNum;
				m_Length = 0;
				m_Location = 0;
				m_Exists = false;
				m_Truncated = false;
			}
		}

		public EfsFileInfo(Efs efs)
		{
			m_Efs = efs;
			m_Num = efs.GetNextFreeNumber();
			m_Length = 0;
			m_Location = -1;
			m_Exists = false;
			m_Truncated = false;
		}

		public void Delete()
		{
		}

		public Efs Efs
		{
			get
			{
				return m_Efs;
			}
		}
		public int Num
		{
			get
			{
				return m_Num;
			}
		}
		public long Length
		{
			get
			{
				// Subtracts the fork length, which the descriptor keeps in whole blocks, from
				// TrueLength.
				return m_Length - FileDescriptor.ResourceForkLength;
			}
		}
		public long TrueLength
		{
			get
			{
				return m_Length;
			}
			set
			{
				m_Length = value;
			}
		}
		public bool Exists
		{
			get
			{
				return m_Exists;
			}
		}
		public bool Truncated
		{
			get
			{
				return m_Truncated;
			}
		}
		public long Location
		{
			get
			{
				return m_Location;
			}
		}
		public bool Allocated
		{
			get
			{
				return ((m_Exists) || (m_Location > 0));
			}
		}

		public EfsFileDescriptor FileDescriptor
		{
			get
			{
				return m_Efd;
			}
		}

		public bool Readable
		{
			get
			{
				// A file that is open for writing under this number does not count as readable.
				return m_Exists && !(m_Efs.WritingFile == m_Num);
			}
		}
	}
}
