namespace Alsator.Utils
{
    /// <summary>
    /// The application system of a program: initialised at its start and terminated at its end.
    /// </summary>
    public static class AppSystem
    {
        static bool isInit = false;

        public static void Init()
        {
            isInit = true;
        }

        public static bool IsInit()
        {
            return isInit;
        }

        public static void Term()
        {
            isInit = false;
        }
    }
}
