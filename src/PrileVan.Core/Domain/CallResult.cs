/*
 * A uniform response envelope with Success, Message and a state code, plus Data in the generic
 * form. The static factories build successes and failures.
 */
namespace PrileVan.Core.Domain
{
    /// <summary>
    /// 调用结果
    /// </summary>
    public class CallResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public EnumStateCode Code { get; set; }

        public static CallResult Ok()
        {
            return new CallResult { Success = true, Code = EnumStateCode.成功 };
        }

        public static CallResult Fail(string message, EnumStateCode code = EnumStateCode.失败)
        {
            // Success keeps its default of false; Code is 500 unless the caller passes a custom
            // code.
            return new CallResult { Message = message, Code = code };
        }

        public static CallResult<T> Ok<T>(T data, string message = null)
        {
            // Unlike the plain Ok, this overload can carry a message alongside the data.
            return new CallResult<T> { Success = true, Code = EnumStateCode.成功, Data = data, Message = message };
        }

        public static CallResult<T> Fail<T>(string message, EnumStateCode code = EnumStateCode.失败)
        {
            return new CallResult<T> { Message = message, Code = code };
        }
    }

    /// <summary>
    /// 带数据的调用结果
    /// </summary>
    public class CallResult<T> : CallResult
    {
        public T Data { get; set; }
    }
}
