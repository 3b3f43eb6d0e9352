using System.Text;

namespace LANDANIX.Module.Dashboard.Temple
{
    /// <summary>
    /// 参数设置
    /// </summary>
    public class ParameterSource : ParameterItemBase
    {

        /// <summary>
        /// 参数数据
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// 数据源ID
        /// </summary>
        public string? DataSourceId { get; set; }


        /// <summary>
        /// 获取参数字符类型
        /// </summary>
        /// <returns></returns>
        public byte[] ToBytes()
        {
            if (!String.IsNullOrEmpty(Source))
            {
                return Encoding.UTF8.GetBytes(Source);
            }
            return null;
        }

        /// <summary>
        /// 初始化指定的数据
        /// </summary>
        /// <param name="data"></param>
        public void Load(byte[] data)
        {
            Source = (data == null ? null : Encoding.UTF8.GetString(data));
        }

        /// <summary>
        /// 加载JsonString
        /// </summary>
        /// <param name="value"></param>
        public void Load(string value)
        {
            Source = value;
        }
    }


    public class ParameterItem : ParameterSource
    {
        /// <summary>
        /// id
        /// </summary>
        public String? ID { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime? CreateAt { get; set; }
    }

    public class ParameterItemAbstract : ParameterItem
    {

    }


}
