/*
 * Response envelope pairing a code, a message and a payload; code 200 means success, and any other
 * code is an error.
 */
namespace LANDANIX.Module.Dashboard.Model.Common
{
    public class DashboardResult<T>
    {
        /// <summary>
        /// Success constructor: code 200 and an empty message.
        /// </summary>
        public DashboardResult(T data)
        {
            Code = 200;
            Message = "";
            Data = data;
        }
        public DashboardResult(int code, string msg, T data)
        {
            Code = code;
            Message = msg;
            Data = data;
        }
        public static DashboardResult<T> GetSuccess(T data)
        {
            return new DashboardResult<T>(data);
        }

        public static DashboardResult<T> GetError(int code, string msg)
        {
            // Data is default(T), for example null for the string results that the exception
            // filter builds.
            return new DashboardResult<T>(code,msg,default(T));
        }
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool Success { get { return Code == 200; } }
        /// <summary>
        /// 返回码
        /// </summary>
        public int Code { get; set; }
        /// <summary>
        /// 返回信息
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// 返回数据
        /// </summary>
        public T Data { get; set; }
    }
}
