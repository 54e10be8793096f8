/*
 * Combines an exception's message with its direct inner exception's message, in parentheses after
 * a blank line; deeper inner exceptions are left out.
 */
namespace Paprika.Shared.Extensions
{
    public static class ExceptionExtensions
    {
        public static string GetInnerErrorMessage(this System.Exception exception)
        {
            var message = exception.Message;
            if (exception.InnerException != null)
            {
                message += "\n\n(" + exception.InnerException.Message + ")";
            }

            return message;
        }
    }
}
