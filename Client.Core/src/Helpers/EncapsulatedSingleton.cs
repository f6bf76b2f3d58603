using System;

namespace Client.Core.Helpers
{
    /// <summary>
    /// Base of platform services that exist once per app (Alert, FullScreenAlert). The instance is
    /// created on first use from the type registered in EncapsulatedRegistry&lt;T&gt;.
    /// </summary>
    public abstract class EncapsulatedSingleton<T> where T : class
    {
        private static readonly object instanceLock = new object();
        private static T singletonInstance;

        public static T SingletonInstance
        {
            get
            {
                if (singletonInstance == null)
                {
                    lock (instanceLock)
                    {
                        if (singletonInstance == null)
                        {
                            singletonInstance = (T)EncapsulatedRegistry.CreateInstance(typeof(T));
                        }
                    }
                }

                return singletonInstance;
            }
        }

        public static bool IsSingletonRegistered(Type type)
        {
            return EncapsulatedRegistry.GetCreateInstanceType(type) != null;
        }
    }
}
