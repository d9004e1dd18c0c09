/*
 * Main takes no arguments and hands the whole run to Logic.Do.
 */
namespace CCCWrap
{
    class Program
    {
        static void Main()
        {
            Logic.Do();
        }
    }
}
