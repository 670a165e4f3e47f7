/*
 * Serializable record giving one data file's download location and local save path.
 */
using System;

namespace LORVINOR.Base
{
	[Serializable]
	public class DataFileInfo
	{	
		public string fileName;
		public string downloadBaseURL;
		public string downloadPath;
		public string savePath;
	}
}
