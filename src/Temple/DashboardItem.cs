using System.Text;

namespace LANDANIX.Module.Dashboard.Temple
{
    /// <summary>
    /// 用于定义报表的基本数据结构
    /// </summary>
    public class DashboardSource
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 显示名称
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// 版本
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// 数据内容
        /// </summary>
        public string Data { get; private set; }

        /// <summary>
        /// 报表类型
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// 目录
        /// </summary>
        public string? Category { get; set; }


        /// <summary>
        /// 获取报表字符类型
        /// </summary>
        /// <returns></returns>
        public byte[] ToBytes()
        {
            return Encoding.UTF8.GetBytes(Data);
        }

        /// <summary>
        /// 初始化指定的数据
        /// </summary>
        /// <param name="data"></param>
        public void Load(byte[] data)
        {
            Data = Encoding.UTF8.GetString(data);
        }

        /// <summary>
        /// 加载JsonString
        /// </summary>
        /// <param name="value"></param>
        public void Load(string value)
        {
            Data = value;
        }



    }


    public class DashboardItem : DashboardSource
    {

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime? CreateAt { get; set; }
    }
}
