namespace Evbedex.Virtual
{
/** 
 * VirtualBitArray -- better than BitArray because
 * it can dynamically add extra bits without fuss.
 * </p>
 *
 * This overloads the virtual byte array: all we need is an
 * accessor indexing by 1s instead of 8s.
 * </p>
 * 
 * Note: This is not a physical database -- it does NOT save its results. It
 * is a lower level feeder for physical databases.
 */
public class VirtualBitArray 
{
	
	VirtualByteArray vba;
	private int count = 0;
	
	//************************************
	public VirtualBitArray() 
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
	public bool this[int i]
	{
		get
		{
			// Bit i is in byte i >> 3, most significant bit first. For example, i = 10 is in byte
			// 1, shifted right by 7 - 2 = 5.
			int tmp = vba[i>>3];
			tmp >>= 7 - (i&7);
			tmp &= 1;
			return (tmp==1);
		}
		set
		{
			int tmp = vba[i>>3];
			int bit_val = 1 << (7 - (i & 7));
			if (value) 
			{
				tmp |= bit_val;
			} 
			else 
			{
				tmp &= ~bit_val;
			}

			vba[i>>3] = (byte)(tmp & 255);
	
			// Count is the highest bit index set plus one; reads leave it unchanged.
			if(i>=count)
			{
				count = i+1;
			}
		}
	}
}
}
