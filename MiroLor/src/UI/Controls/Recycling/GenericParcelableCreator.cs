using System;
using Android.OS;

namespace MiroLor.UI.Tools
{
    /// <summary>
    /// The CREATOR a saved view state exports: it rebuilds the state from a parcel through the
    /// factory its class hands in.
    /// </summary>
    public class GenericParcelableCreator<T> : Java.Lang.Object, IParcelableCreator where T : Java.Lang.Object
    {
        private readonly Func<Parcel, T> createFunc;

        public GenericParcelableCreator(Func<Parcel, T> createFromParcelFunc)
        {
            createFunc = createFromParcelFunc;
        }

        public Java.Lang.Object CreateFromParcel(Parcel source)
        {
            return createFunc(source);
        }

        public Java.Lang.Object[] NewArray(int size)
        {
            return new T[size];
        }
    }
}
