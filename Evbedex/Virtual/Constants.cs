namespace Evbedex.Virtual
{
	/// <summary>
	/// Constants of the paged storage scheme:
	/// 10 bits for the changing pagetable (PageTableBits)
	/// 11 bits for byte offset within a page (PageBits)
	/// </summary>
  class  Constants
	{
		/// <summary>
	  /// 10 bits for changing pagetable
	  /// </summary>
	public const  int PageTableBits = 10;
	/// <summary>
	  /// 2^(10)
	  /// </summary>
	public const long PageTableSize = 1024;// 2^(10);
	/// <summary>
	  /// 0,0 00000,1 1111
	  /// </summary>
	public const long PageTableMask = 1023;// 2^(5+5)-1;	
	/// <summary>
	  /// last 11 bits for page index/index within page
	  /// </summary>
	public const  int PageBits = 11;	
	/// <summary>
	  /// 2^(11)
	  /// </summary>
	public const long PageSize = 2048;// 2^(11);
	/// <summary>
	  /// 00000,1 1111,1111
	  /// </summary>
	public const long PageMask = 2047;// 2^(11)-1; 
	
}//end class
}
