/*
 * Builds diagnostic text about displays, CPU, memory, OS and computer model from Win32, WinForms
 * and WMI, one "Key:value" line each. enumFileInfo separately lists a folder's files with their
 * write time and SHA-1 hash. gather appends to an instance buffer, so calling it twice on one
 * object returns the first report repeated.
 */
using System;
using System.Management;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using System.IO;
using System.Security.Cryptography;
using System.Linq;

namespace utils
{
    public class InfoTest
    {
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern bool SetProcessDPIAware();

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern IntPtr GetWindowDC(IntPtr hwnd);

        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        static extern int GetDeviceCaps(IntPtr hdc, int index);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern int ReleaseDC(IntPtr hwnd, IntPtr hdc);

        const int LOGPIXELSX = 88;
        const int LOGPIXELSY = 90;

        StringBuilder strbuf = new StringBuilder();

        /// <summary>
        /// This setter-only property appends each assigned string plus CRLF to strbuf.
        /// </summary>
        string Buffer { set { strbuf.Append(value); strbuf.Append("\r\n"); } }

        public string gather()
        {
            // The process is marked DPI-aware before the screen DC is read, so the DPI values are
            // not the virtualized ones given to unaware processes.
            SetProcessDPIAware();
            // A zero window handle gets the DC of the whole screen, and it is released with the
            // same zero handle.
            IntPtr hdc = GetWindowDC((IntPtr)0);
            Buffer = string.Format("DpiX:{0}", GetDeviceCaps(hdc, LOGPIXELSX));
            Buffer = string.Format("DpiY:{0}", GetDeviceCaps(hdc, LOGPIXELSY));
            ReleaseDC((IntPtr)0, hdc);

            Buffer = string.Format("MonitorCount:{0}",SystemInformation.MonitorCount);
            Buffer = string.Format("MonitorsSameDisplayFormat:{0}",SystemInformation.MonitorsSameDisplayFormat);
            Buffer = string.Format("PrimaryMonitorMaximizedWindowSize:{0}",SystemInformation.PrimaryMonitorMaximizedWindowSize);
            Buffer = string.Format("PrimaryMonitorSize:{0}",SystemInformation.PrimaryMonitorSize);
            Buffer = string.Format("Secure:{0}",SystemInformation.Secure);
            Buffer = string.Format("VirtualScreen:{0}",SystemInformation.VirtualScreen);
            Buffer = string.Format("WorkingArea:{0}",SystemInformation.WorkingArea);

			// CPUの情報
			var cpu = new ManagementClass("Win32_Processor");
			// One pair of lines is written per processor instance, so machines with several
			// processors repeat these keys.
			foreach (ManagementObject aItem in cpu.GetInstances())
			{
				this.Buffer = string.Format("NumberOfCores:{0}",Convert.ToInt32(aItem.GetPropertyValue("NumberOfCores")));
				this.Buffer = string.Format("NumberOfLogicalProcessors:{0}",Convert.ToInt32(aItem.GetPropertyValue("NumberOfLogicalProcessors")));
			}
			// OSの情報
			var oshw = new ManagementClass("Win32_OperatingSystem");
			foreach (ManagementObject aItem in oshw.GetInstances())
			{
				// WMI reports these sizes in kilobytes, so dividing by 1,000,000 gives decimal
				// gigabytes; for example, 16,000,000 KB gives 16.
				this.Buffer = string.Format("合計物理メモリ:{0}[GB]",(double.Parse(aItem["TotalVisibleMemorySize"].ToString()) / (1000000)));
				this.Buffer = string.Format("利用可能物理メモリ:{0}[GB]",(double.Parse(aItem["FreePhysicalMemory"].ToString()) / (1000000)));
				this.Buffer = string.Format("OperatingSystem Manufacturer:{0}",aItem["Manufacturer"]);
				this.Buffer = string.Format("OperatingSystem Caption:{0}",aItem["Caption"]);
				this.Buffer = string.Format("OperatingSystem Version:{0}",aItem["Version"]);
			}
			var hw = new ManagementClass("Win32_ComputerSystem");
			foreach (ManagementObject aItem in hw.GetInstances())
			{
				this.Buffer = string.Format("Computer Manufacturer:{0}",aItem["Manufacturer"]);
				this.Buffer = string.Format("Computer Model:{0}",aItem["Model"]);
			}
			var str = SYREVIK.Misc.GetRegistryValue(@"HKEY_LOCAL_MACHINE\Hardware\Description\System\CentralProcessor\0\ProcessorNameString");
			this.Buffer = string.Format("ProcessorName:{0}",str);
			return this.strbuf.ToString();
		}
		public string enumFileInfo(string path=".") {
			var result = new StringBuilder();
			// Files are sorted newest first. The lambda always returns true, so All visits every
			// file and is used only for its side effects.
			var found = Directory.GetFiles(path).OrderByDescending(f => File.GetLastWriteTime(f)).All( fileName => {
				var fileInfo = new FileInfo( fileName );
				// Each file is hashed in full; a file that cannot be opened throws out of the
				// method, and the text built so far is lost.
				var fs = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
				var sha1 = new System.Security.Cryptography.SHA1CryptoServiceProvider();
				byte[] bs = sha1.ComputeHash(fs);
				sha1.Clear();
				fs.Close();
				var sb = new System.Text.StringBuilder();
				foreach (byte b in bs){
					// "x2" gives two lowercase hex digits per byte, so the 20-byte SHA-1 becomes
					// 40 characters.
					sb.Append(b.ToString("x2"));
				}
				var res = string.Format("{0}[{1}][{2}]\r\n",fileInfo.Name,fileInfo.LastWriteTime,sb.ToString());
				result.Append(res);
				return true;
			});			
			return result.ToString();
		}
	}
}
