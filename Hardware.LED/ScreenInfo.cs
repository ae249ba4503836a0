using System.Runtime.InteropServices;

namespace Hardware.LED
{
	/// <summary>
	/// 显示屏设置信息
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
	public  struct ScreenInfo
	{
        /// <summary>
        /// 显示屏宽度
        /// </summary>
		public int screenwidth;
        /// <summary>
        /// 显示屏高度
        /// </summary>
		public int screenheight;
        /// <summary>
        /// 双色基色
        /// </summary>
		public int dbcolor;
        /// <summary>
        /// 显示屏波特率
        /// </summary>
		public int baud;
        /// <summary>
        /// 显示屏名称
        /// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 25)]
		public string screenname;
	};

}
