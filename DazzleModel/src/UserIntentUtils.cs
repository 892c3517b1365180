/*
 * Classifies a UserIntent as foreground unless it is one of the four background kinds listed
 * below; every other value falls to the default branch.
 */
namespace Dazzle.Model
{
    public static class UserIntentUtils
    {
        public static bool IsForeground(this UserIntent intent)
        {
            switch (intent)
            {
                case UserIntent.Background:
                case UserIntent.LogoffTimer:
                case UserIntent.Automation:
                case UserIntent.Logoff:
                    return false;

                default:
                    return true;
            }
        }
    }
}
