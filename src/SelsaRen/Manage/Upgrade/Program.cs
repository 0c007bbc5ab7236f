/*
 * Runs the upgrade and exits with 0 on success, -1 on failure.
 */
namespace SelsaRen.Manage.Upgrade
{
    class Program
    {
        static int Main()
        {
            if (!Upgrade10to20.Upgrade())
                return -1;
            else
                return 0;
        }
    }
}
