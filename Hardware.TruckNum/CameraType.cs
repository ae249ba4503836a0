namespace Hardware.TruckNum
{
    /// <summary>
    /// Explicit values 0 and 1 let stored or configured numbers map back unchanged.
    /// </summary>
    public enum CameraType
    {
        /// <summary>
        /// 车牌相机
        /// </summary>
        Gate=0,
        /// <summary>
        /// 高速散改业务 的扫描相机
        /// </summary>
        Bulk=1,
    }
}
