/*
 * Declares ResponseHandler, a class with no members.
 */
namespace 视图
{
	public class ResponseHandler
    {
	}
}
