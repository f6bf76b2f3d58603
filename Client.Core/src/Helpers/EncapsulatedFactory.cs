namespace Client.Core.Helpers
{
    /// <summary>
    /// Base of platform objects made anew for each use (WebView, Browser, controls), from the type
    /// registered in EncapsulatedRegistry&lt;T&gt;. A non-null argument is passed to the
    /// constructor.
    /// </summary>
    public abstract class EncapsulatedFactory<T> where T : class
    {
        public static T CreateInstance(object argument)
        {
            return argument == null
                ? (T)EncapsulatedRegistry.CreateInstance(typeof(T))
                : (T)EncapsulatedRegistry.CreateInstance(typeof(T), argument);
        }
    }
}
