/*
 * Two-valued outcome of a response, either Success or Fail.
 */
using System.Xml.Serialization;

namespace BrataLio.Merge.Client.Data.Responses
{
    public enum ResponseResult
    {
        Success,
        Fail
    }
}
