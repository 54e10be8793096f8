/*
 * Carries no data, so the message's type is its whole content.
 */
namespace Paprika.Android.Messages
{
    public class HideNavigationDrawer
    {
        public HideNavigationDrawer()
        {
        }
    }
}
