/*
 * Lazily creates one shared T per type argument on first GetInstance call.
 */
namespace DanteLib
{
    public static class SingleTon<T> where T : class, new()
    {
        private static T _instance = default(T);
        public static T GetInstance()
        {
            // CompareExchange stores only the first instance; an extra instance built in a race is
            // discarded.
            if (_instance == null)
                System.Threading.Interlocked.CompareExchange<T>(ref _instance, new T(), null);
            return _instance;
        }
    }
}
