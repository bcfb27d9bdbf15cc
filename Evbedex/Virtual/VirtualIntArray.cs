/*
 * Packs each int into four consecutive bytes of a VirtualByteArray, most significant byte first,
 * so element i occupies bytes 4i to 4i+3.
 */
namespace Evbedex.Virtual
{
	/// <summary>
	/// Growable array of ints, stored big-endian in a VirtualByteArray.
	/// </summary>
	public class VirtualIntArray
	{
		VirtualByteArray vba;
		//**********
		private int count = 0;
		
		//************************************
		public VirtualIntArray() 
		{		 
			vba = new VirtualByteArray();
			count = 0;
		}

		//****************************************
		public int Count
		{
			get
			{
				return count;
			}
		}
		public int this[int i]
		{
			get
			{
				int a = vba[i<<2];
				int b = vba[(i<<2)+1];
				int c = vba[(i<<2)+2];
				int d = vba[(i<<2)+3];

				// Bytes come back as 0 to 255, so shifting the first one to the top restores the
				// sign: bytes FF FF FF FE give -2.
				return a << 24  | b << 16 | c << 8 | d;
			}
			set
			{
				vba[i<<2] = (byte)(  255 &  value >> 24 );
				vba[(i<<2)+1] = (byte)(  255 &  value >> 16);
				vba[(i<<2)+2] = (byte)(  255 &  value >> 8);
				vba[(i<<2)+3] = (byte)(  255 & value );

				// One past the highest index written; reads never change it.
				if(i>=count)
				{
					count = i+1;
				}
			}
		}
	}
}
