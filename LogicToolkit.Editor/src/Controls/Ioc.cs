namespace Controls
{
    /// <summary>
    /// Holds the one service bound for T; binding again replaces the earlier service.
    /// </summary>
    internal static class Ioc<T> where T : class
    {
        private static T s_Instance;

        public static void Bind(T instance)
        {
            s_Instance = instance;
        }
    }
}
