namespace Tortabex.Models
{
    /// <summary>
    /// 设备ID
    /// </summary>
    public class DeviceModel
    {
        /// <summary>
        /// 唯一设备ID(随机生成的uuid)
        /// </summary>
        public string deviceId { get; set; }

    }
}
