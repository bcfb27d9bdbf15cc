using System;
using Microsoft.Win32;
using System.Windows.Forms;
using Evbedex.GUI;

namespace Evbedex
{
	/// <summary>
	/// This class is used as a time bomb feature for the software.
	/// It will prevent the software from functioning after a given time period.
	/// Currently there is a registry entry written to prevent the program from running
	/// even if the computer date is changed to be after the expiration date, or 
	/// even if the software is reinstalled.
	/// </summary>
	public class TimeLock
	{
		public const String DOWNLOAD_URL="http://www.vendor.example/";
		private const bool ENABLE_REGISTRY=true;
		private const String REGISTRY_KEY="Software\\Microsoft\\Windows\\CurrentVersion\\FLSDnet";
		private const String REGISTRY_VALUE="SmoothScrolling";
		private DateTime currentTime;
		private DateTime warningTime;
		private DateTime expDate;
		private bool regMarkedExpired;
		
		public TimeLock(DateTime expirationDate, int daysOutWarning)
		{
			expDate=expirationDate;
			currentTime=System.DateTime.Now;
			TimeSpan warningSpan;
			
			if(daysOutWarning>0){
				warningSpan=new TimeSpan(daysOutWarning,23,59,59,999);
			}else{
				warningSpan=new TimeSpan(0,0,0,0,0);
			}
			// The warning span is whole days plus 23:59:59.999. For example, with daysOutWarning 3
			// and expiry at midnight, warnings begin almost four days early. A value of zero or
			// less leaves no warning period.
			warningTime=expDate-warningSpan;
				
			regMarkedExpired=registryExpired();
			
			// Once the registry mark exists, the lock fires whatever the system clock says, so
			// setting the date back does not undo expiry.
			if(currentTime>expDate||regMarkedExpired){
				// The mark is written only on the first expired run; later runs find it and skip
				// the write.
				if(!regMarkedExpired)markRegistry();
				Application.Run(new TimeLockExpiredForm(expDate));
				// Construction never completes after expiry: the expired window runs first, then
				// this exception is thrown, so callers must expect TimeLockExpiredException.
				throw new TimeLockExpiredException(""+expDate.ToShortDateString());
			}else if(currentTime>=warningTime){
				new TimeLockWarningForm(expDate);
			}
		}
		
		/// <summary>
		/// Writes a tag to the registry so the software expires 
		/// even if the computer date is changed or the software is
		/// uninstalled and reinstalled.
		/// </summary>
		private void markRegistry(){
			RegistryKey regKey;
			regKey=Registry.LocalMachine.CreateSubKey(REGISTRY_KEY);
			regKey.SetValue(REGISTRY_VALUE,"true");
		}
		
		/// <summary>
		/// Checks registry to see if this software has been
		/// marked as expired.
		/// </summary>
		/// <returns>true if registry entry exists, false otherwise</returns>
		private bool registryExpired(){
			RegistryKey regKey;
			regKey=Registry.LocalMachine.OpenSubKey(REGISTRY_KEY);
			if(regKey==null){
				return false;
			}
			String regValue=((String)regKey.GetValue(REGISTRY_VALUE));
			if(regValue==null){
				return false;
			}
			// Any value under this name counts as expired; its content is not checked.
			return true;
		}
	}//end TimeLock
}
